/*
 * Walks the quest type, quest list, quest level and scout screens by tapping named objects. The
 * tests check view names, whether buttons are shown or enabled, and the progress stored by the
 * game. Between steps, progress is set directly with PutUserQuest and CreateUserUnit, and the view
 * is reopened so it is rebuilt from that data. The scout test pays for a scout with smedals, then
 * tries a ruby scout with no rubies, which must lead to the store. The recording test checks that
 * the record buttons switch the Everyplay recording state.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The quest selection screens (quest type, quest list, quest levels) and the scout, through taps.</summary>
    public class QuestAndScoutTests : GameTest
    {
        /// <summary>
        /// Separate from Shown, because locked quests stay visible while their buttons are
        /// disabled.
        /// </summary>
        static bool Interactable(string path) { return Find(path).GetComponent<Button>().interactable; }

        [Fact]
        public void QuestTypeShowsItsTutorialUntilTrainingAndLocksTheGachaQuestUntilAGachaUnitIsOwned()
        {
            StartGame();
            Tap("ButtonQuest");
            Assert.Equal("QuestTypeView", ViewName);
            // The quest type tutorial appears on the first visit and is closed with its button.
            Assert.True(Shown("TutorialController"));
            Tap("TutorialCloseButton");
            Assert.False(Shown("TutorialController"));
            // With only the starting units, the gacha quest is disabled and shows its lock key.
            Assert.False(Interactable("ButtonGachaQuest"));
            Assert.True(Shown("GachaLockKey"));

            Tap("ButtonTrainingQuest");
            Assert.Equal("BattleTrainingTypeView", ViewName);
            UnitManager.Instance.CreateUserUnit(12);
            // After the training menu has been visited and gacha unit 12 is owned, the reopened
            // view has no tutorial and the gacha quest is open.
            Open("QuestTypeView");
            Assert.False(Shown("TutorialController"));
            Assert.True(Interactable("ButtonGachaQuest"));
            Assert.False(Shown("GachaLockKey"));
            Tap("ButtonGachaQuest");
            Assert.Equal("QuestView", ViewName);
            // The gacha quest list offers owned unit 12 and does not list normal quest unit 5.
            Assert.True(Interactable("unit_id_12"));
            Assert.False(Shown("unit_id_5"));

            Tap("unit_id_12");
            Assert.Equal("QuestLevelView", ViewName);
            Tap("ButtonReturn");
            Assert.True(Shown("unit_id_12"), "the gacha quest's levels return to the gacha list");
            Tap("ButtonReturn");
            Tap("ButtonSpecialQuest");
            Assert.Equal("QuestLevelView", ViewName);
            // The special quest opens the levels of the advent unit that GetAdventUnitIndex(2, 2)
            // picks from the list sorted by advent order.
            Assert.Equal(UnitManager.Instance.FindAdventQuestUnitsOrderByAdventSortOrderAsc()[GameUtils.GetAdventUnitIndex(2, 2)].unitTypeName, TextOf("textUnitname"));
            Tap("ButtonReturn");
            Assert.Equal("QuestTypeView", ViewName);
            Tap("ButtonInfo");
            // The info button shows the QuestSelect page of the tutorial.
            Assert.True(Shown("TutorialController/QuestSelect"));
            Tap("ButtonReturn");
            Assert.Equal("HomeView", ViewName);
        }

        [Fact]
        public void TheRecordingButtonsReachTheRecordingService()
        {
            StartGame();
            Open("QuestTypeView");
            Tap("ButtonRecord");
            // While recording, the record button is hidden and the stop button is shown; after
            // stopping, record, edit and share appear.
            Assert.True(Everyplay.IsRecording());
            Assert.False(Shown("ButtonRecord"));
            Assert.True(Shown("ButtonStopRecord"));
            Tap("ButtonStopRecord");
            Assert.False(Everyplay.IsRecording());
            Assert.True(Shown("ButtonRecord") && Shown("ButtonEdit") && Shown("ButtonShare"));
        }

        [Fact]
        public void QuestsAndLevelsOpenOneAfterAnotherAsTheEarlierOnesAreCleared()
        {
            StartGame();
            Open("QuestView");
            // With no progress, only the first quest, unit 5, is open, and unit 6 shows a key.
            Assert.True(Interactable("unit_id_5"));
            Assert.False(Interactable("unit_id_6"));
            Assert.True(Shown("unit_id_6/IconKey"));
            Tap("unit_id_5");
            Assert.Equal("QuestLevelView", ViewName);
            // Choosing a quest stores its list position in LAST_QUEST_ID: 0 for unit 5 here, and 1
            // for unit 6 below.
            Assert.Equal(0, PlayerPrefs.GetInt("LAST_QUEST_ID", -1));
            Assert.Equal("Warrior", TextOf("textUnitname"));
            Assert.True(Shown("attackArea/EnemyUnit"));
            Assert.Equal("7", TextOf("levelRecord_1/Level2/LabelLevel"));
            Assert.True(Interactable("levelRecord_0/Level1"));
            // An uncleared level shows its reward image, and the next level is locked with a key.
            Assert.True(Shown("levelRecord_0/Level1/ImageReward"));
            Assert.False(Interactable("levelRecord_0/Level2"));
            Assert.True(Shown("levelRecord_0/Level2/ImageKey"));

            Tap("characterStoryButton");
            Assert.True(Shown("InfoTip"));
            Tap("InfoTip/buttonClose");

            // Recording quest 5 at 1 removes level 1's reward mark, opens level 2 and keeps level
            // 3 locked; it also unlocks quest 6 in the list.
            UserManager.Instance.PutUserQuest(5, 1);
            Open("QuestLevelView", 5);
            Assert.False(Shown("levelRecord_0/Level1/ImageReward"));
            Assert.True(Interactable("levelRecord_0/Level2"));
            Assert.False(Interactable("levelRecord_0/Level3"));
            Tap("ButtonReturn");
            Assert.Equal("QuestView", ViewName);
            Assert.True(Interactable("unit_id_6"));
            Tap("unit_id_6");
            Assert.Equal(1, PlayerPrefs.GetInt("LAST_QUEST_ID", -1));
            // With LAST_QUEST_ID at 4, the reopened list starts scrolled to the bottom, at a
            // vertical position of 0.
            PlayerPrefs.SetInt("LAST_QUEST_ID", 4);
            Open("QuestView");
            Assert.Equal(0f, Find("ScrollView").GetComponent<ScrollRect>().verticalNormalizedPosition);
            Tap("unit_id_6");
            Tap("levelRecord_0/Level1");
            Assert.Equal("PartyOrganizationView", ViewName);
            Tap("ButtonHome");
            Assert.Equal("HomeView", ViewName);
        }

        [Fact]
        public void AScoutPaysItsMedalsAddsTheUnitAndPlaysTheEffectAndTooFewRubiesOpenTheStore()
        {
            StartGame();
            // Quests 5 and 6 are recorded as cleared before scouting, and the third unit row still
            // shows a key.
            UserManager.Instance.PutUserQuest(5, 1);
            UserManager.Instance.PutUserQuest(6, 1);
            var user = UserManager.Instance.FindUser();
            // The smedal count is saved through SyncSaveUser so the scout view reads 2500.
            user.smedal = 2500;
            UserManager.Instance.SyncSaveUser(user);
            Tap("ButtonScout");
            Tap("ButtonNormalScout");
            Assert.Equal("ScoutView", ViewName);
            Tap("TutorialCloseButton");
            Assert.Equal(1, PlayerPrefs.GetInt("SHOW_TUTORIAL_SCOUT", 0));
            Assert.True(Shown("UnitsRecord_0/Unit3/IconKey"));

            Tap("UnitsRecord_0/Unit1");
            Tap("buttonSmedalScoutDecision");
            Tap("ButtonModalCommit");
            Assert.NotNull(UnitManager.Instance.FindUserUnitByUnitId(5));
            // The scout adds unit 5 and takes the smedal cost for its rarity from 2500.
            Assert.Equal(2500 - GameUtils.GetRequiredScoutSmedal((int)UnitManager.Instance.FindUnit(5).unitRarityId), UserManager.Instance.FindUser().smedal);
            Assert.Equal("Warrior", TextOf("unitTitle"));
            Assert.True(Interactable("scoutEffect"), "the effect has ended");
            Tap("scoutEffect");
            Assert.False(Shown("scoutEffect"));

            // The user has no rubies, so committing a ruby scout opens the store and unit 6 is
            // still not owned.
            Tap("UnitsRecord_0/Unit1");
            Tap("buttonRubyScoutDecision");
            Tap("ButtonModalCommit");
            Assert.Equal("StoreView", ViewName);
            Assert.Null(UnitManager.Instance.FindUserUnitByUnitId(6));
        }
    }
}
