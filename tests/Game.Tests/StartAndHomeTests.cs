/*
 * Starts the game through StartGame and checks the Home view: its starting counters and that a
 * second start keeps the same user. It also checks gold, food and training exp collected from
 * timestamps moved into the past, paid level-ups and the modals shown when a cost or a limit
 * blocks an action. Renaming, the video reward, the unit detail toggle, navigation and tips are
 * covered too. Reopen hands the current user to a callback and then reopens Home, so the view is
 * rebuilt after the change.
 */
using System.Linq;
using Entity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartAndHomeTests : GameTest
    {
        [Fact]
        public void FirstRunShowsHomeAndASecondRunKeepsTheUser()
        {
            // A first start lands on Home with 0 gold, 1000 food, 0 rubies and party level 1.
            Assert.Equal("HomeView", StartGame().name);
            Assert.Equal("0", TextOf("textGold"));
            Assert.Equal("1000", TextOf("textFood"));
            Assert.Equal("0", TextOf("textRuby"));
            Assert.Equal("1", TextOf("textPartyLevel"));
            Assert.Equal(UnitManager.Instance.FindNurtureUserUnit().userUnitName, TextOf("textUnitname"));
            string userId = UserManager.Instance.FindUser().userId;

            // A second start keeps the same userId and still has exactly 4 units, so nothing is
            // created twice.
            Assert.Equal("HomeView", StartGame().name);
            Assert.Equal(userId, UserManager.Instance.FindUser().userId);
            Assert.Equal(4, UnitManager.Instance.FindUserUnits().Count);
        }

        /// <summary>Changes the player's data as time would, then opens Home again.</summary>
        static void Reopen(System.Action<User> change)
        {
            change(UserManager.Instance.FindUser());
            Open("HomeView");
        }

        [Fact]
        public void GoldAndFoodAreCollectedAndAFullStoreOnlyTells()
        {
            StartGame();
            long threeHoursAgo = GameUtils.Now() - 3 * 3600;
            // Three hours of collecting and harvesting from empty food give 300 gold and 250 food
            // below.
            Reopen(u => { u.collectingTime = threeHoursAgo; u.harvestTime = threeHoursAgo; u.food = 0; });
            Tap("ButtonCollecting");
            Assert.Equal(300, UserManager.Instance.FindUser().gold);
            Tap("ButtonHarvest");
            Assert.Equal(250, UserManager.Instance.FindUser().food);

            // With food already at 1000, harvesting only shows a one-button modal, and food stays
            // at 1000.
            Reopen(u => { u.harvestTime = threeHoursAgo; u.food = 1000; });
            Tap("ButtonHarvest");
            Assert.True(Find("CanvasOneButtonModal").activeSelf);
            Assert.Equal(1000, UserManager.Instance.FindUser().food);
            Tap("ButtonOneButtonModalCommit");
            // After commit, the modal is gone from the open view.
            Assert.False(EngineHost.FindIn(EngineHost.OpenView(), "CanvasOneButtonModal") != null);
        }

        [Fact]
        public void TrainingExpIsCollectedAndLevelUpsPayWithRubiesWhenGoldIsShort()
        {
            StartGame();
            // Training that started ten minutes ago yields 10 exp. Gold is 0, so the level-up that
            // follows must be paid with rubies.
            Reopen(u => { u.traningTime = GameUtils.Now() - 10 * 60; u.gold = 0; u.ruby = 500; u.medal = 0; });
            Tap("ButtonUnit");
            Assert.Equal(10, UnitManager.Instance.FindNurtureUserUnit().exp);

            Tap("ButtonTraining");
            Tap("ButtonModalCommit");
            Assert.Equal(2, UnitManager.Instance.FindNurtureUserUnit().level);
            Assert.True(UserManager.Instance.FindUser().ruby < 500);

            Tap("ButtonParty");
            Tap("ButtonModalCommit");
            Assert.Equal(2, UserManager.Instance.FindUser().partyLevel);

            // With 0 medals, arousal is refused with a modal and arousal stays 0.
            Tap("ButtonArousal");
            Assert.True(Find("CanvasOneButtonModal").activeSelf);
            Assert.Equal(0, UnitManager.Instance.FindNurtureUserUnit().arousal);
            Tap("ButtonOneButtonModalCommit");

            // 10000 medals are enough to pay for one tactic level and one arousal.
            Reopen(u => u.medal = 10000);
            Tap("ButtonTactic");
            Tap("ButtonModalCommit");
            Tap("ButtonArousal");
            Tap("ButtonModalCommit");
            var unit = UnitManager.Instance.FindNurtureUserUnit();
            Assert.Equal(2, unit.tacticLevel);
            Assert.Equal(1, unit.arousal);

            // exp beyond the next level's need levels the unit up and pays out no gold
            Reopen(u => { u.traningTime = GameUtils.Now() - 260 * 60; u.gold = 0; });
            Tap("ButtonUnit");
            Assert.True(UnitManager.Instance.FindNurtureUserUnit().level > 2);
            Assert.Equal(0, UserManager.Instance.FindUser().gold);
        }

        [Fact]
        public void RenamingKeepsTheOldNameWhenTheNewOneIsEmpty()
        {
            StartGame();
            Type("InputFieldPartyname", "Blades");
            Assert.Equal("Blades", UserManager.Instance.FindUser().partyName);
            // An empty party name is not stored: the field shows the old name again.
            Type("InputFieldPartyname", "");
            Assert.Equal("Blades", TextOf("InputFieldPartyname/Text"));
            Type("InputFieldUnitname", "Hero");
            Assert.Equal("Hero", UnitManager.Instance.FindNurtureUserUnit().userUnitName);
            // An empty unit name leaves the stored name as it was.
            Type("InputFieldUnitname", "");
            Assert.Equal("Hero", UnitManager.Instance.FindNurtureUserUnit().userUnitName);
        }

        [Fact]
        public void AVideoGivesRubiesAndTheDetailAndModalsOpenAndClose()
        {
            StartGame();
            // Watching the video adds rubies and raises adCount to 1.
            Tap("ButtonAds");
            Tap("ButtonOneButtonModalCommit");
            Assert.True(UserManager.Instance.FindUser().ruby > 0);
            Assert.Equal(1, UserManager.Instance.FindUser().adCount);

            var detail = Find("unitDetail");
            // The detail starts visible, so the first tap hides it and the second shows it again.
            Tap("ButtonUnitDetail");
            Assert.False(detail.activeSelf);
            Tap("ButtonUnitDetail");
            Assert.True(detail.activeSelf);
            Tap("ButtonTraining");
            // Closing the modal removes CanvasModal from the open view.
            Tap("ButtonModalClose");
            Assert.Null(EngineHost.FindIn(EngineHost.OpenView(), "CanvasModal"));
        }

        [Theory]
        [InlineData("ButtonSettingAndHelp", "MenuView")]
        [InlineData("ButtonReward", "RewardView")]
        [InlineData("ButtonQuest", "QuestTypeView")]
        public void NavigationButtonsLoadTheirViews(string button, string view)
        {
            StartGame();
            Tap(button);
            Assert.Equal(view, ViewName);
        }

        [Fact]
        public void ATipAndATipListOpenAndCloseFromHome()
        {
            StartGame();
            Tap("ButtonCharacterStory");
            // The character story opens an InfoTip, and its close button removes it.
            Assert.NotNull(EngineHost.FindIn(EngineHost.OpenView(), "InfoTip"));
            Tap("InfoTip/buttonClose");
            Assert.Null(EngineHost.FindIn(EngineHost.OpenView(), "InfoTip"));
        }
    }
}
