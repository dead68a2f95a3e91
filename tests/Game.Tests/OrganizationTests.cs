/*
 * Drives the party, deck, result and nurture organization screens with the GameTest tap, open and
 * type helpers. Each test checks both the text on screen and the user and unit data stored behind
 * it. RequiredFood gets the expected food cost from the game's own GetRequireFood, so the
 * assertions follow that formula instead of fixed numbers. The tests cover leader display and
 * renaming, free and random party choice, and when food is charged. They also cover buying missing
 * food with rubies and the nurture unit that Home shows.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Party, deck and result organization before a quest battle, and the nurture unit, through taps.</summary>
    public class OrganizationTests : GameTest
    {

        /// <summary>
        /// Finds the unit's rarity and its quest number under the normal scout type, then asks
        /// GetRequireFood for the cost at the given quest level.
        /// </summary>
        static int RequiredFood(int level, int questUnitId)
        {
            var unit = UnitManager.Instance.FindUnit(questUnitId);
            return GameUtils.GetRequireFood(UnitManager.Instance.GetQuestNo(questUnitId, UnitManager.ScoutType.Normal), level, false, (int)unit.unitRarityId);
        }

        [Fact]
        public void PartyOrganizationShowsTheLeaderRenamesItAndGoesToTheStoreWhenFoodAndRubiesAreShort()
        {
            StartGame();
            var leader = UnitManager.Instance.FindLeaderUserUnit();
            // The leader is saved with exp 15 so the exp bar can be checked at a size of 0.5
            // below.
            leader.exp = 15;
            UnitManager.Instance.userUnitDao.Put(DBManager.Instance.UserDb, leader);
            // Level 1 of quest unit 5 is tapped to reach the party organization with this leader.
            Open("QuestLevelView", 5);
            Tap("levelRecord_0/Level1");
            Assert.Equal(leader.userUnitName, TextOf("textLeaderUnitName"));
            Assert.Equal(0.5f, Find("scrollBarUnitExp").GetComponent<Scrollbar>().size);
            // All four member slots of the first unit row must show an icon sprite.
            Assert.Equal(4, Enumerable.Range(1, 4).Count(i => Find("UnitsRecord_0/Unit" + i + "/Icon").GetComponent<Image>().sprite != null));

            Type("renameField", "Captain");
            Assert.Equal("Captain", UnitManager.Instance.FindLeaderUserUnit().userUnitName);

            Tap("ButtonLeaderDecision");
            Tap("ButtonRandom");
            // A random party costs RequiredFood(1, 5), and turning on the boost toggle doubles the
            // shown cost.
            Assert.Equal(RequiredFood(1, 5).ToString(), TextOf("resourceText"));
            Tap("Toggleboost");
            Assert.Equal((2 * RequiredFood(1, 5)).ToString(), TextOf("resourceText"));
            // With no food and no rubies at all, the cost cannot be paid, so confirming sends the
            // player to the store.
            SetUser(u => { u.food = 0; u.ruby = 0; u.purchasedRuby = 0; });
            Tap("ButtonRandom");
            Tap("ButtonNormal");
            Assert.Equal("StoreView", ViewName);

            // The party view is opened directly with level 1 and unit 5 to check that its return
            // button goes back to the quest levels.
            Open("PartyOrganizationView", 1, 5);
            Tap("ButtonReturn");
            Assert.Equal("QuestLevelView", ViewName);
        }

        [Fact]
        public void AFreePartyIsPickedOnTheDeckSavedAndTakenIntoTheBattle()
        {
            StartGame();
            Open("PartyOrganizationView", 1, 5);
            Tap("ButtonLeaderDecision");
            Tap("ButtonFree");
            Tap("ButtonNormal");
            Assert.Equal("DeckOrganizationView", ViewName);
            Tap("TutorialCloseButton");
            // Closing the deck tutorial records SHOW_TUTORIAL_DECK_FREE as 1.
            Assert.Equal(1, PlayerPrefs.GetInt("SHOW_TUTORIAL_DECK_FREE", 0));

            // Deciding with an empty deck leaves the deck view open.
            Tap("buttonDecision");
            Assert.Equal("DeckOrganizationView", ViewName);
            // Three taps fill members 1 to 3 in tap order.
            Tap("UnitsRecord_0/Unit1");
            Tap("UnitsRecord_0/Unit2");
            Tap("UnitsRecord_0/Unit3");
            var members = Enumerable.Range(1, 4).Select(i => Find("DeckBoard/Member" + i).GetComponent<PartyMember>()).ToList();
            var picked = members.Take(3).Select(m => m.UserUnit.unitId).ToList();
            // Tapping the first unit again removes it: the later members move up one slot and
            // member 3 becomes empty.
            Tap("UnitsRecord_0/Unit1");
            Assert.Equal(picked.Skip(1), members.Take(2).Select(m => m.UserUnit.unitId));
            Assert.Null(members[2].UserUnit);
            // After the shift, member 1 holds picked[1], so tapping it shows that unit's name as
            // leader.
            Tap("DeckBoard/Member1");
            Assert.Equal(UnitManager.Instance.FindUserUnitByUnitId((int)picked[1]).userUnitName, TextOf("textLeaderUnitName"));

            // Food is noted before deciding, because the result view charges nothing and only
            // ButtonGoBattle takes RequiredFood(1, 5).
            int food = (int)UserManager.Instance.FindUser().food;
            Tap("buttonDecision");
            Assert.Equal("PartyOrganizationResultView", ViewName);
            // The saved party, leader excluded, must hold the two remaining picks; both sides are
            // sorted so slot order does not matter.
            Assert.Equal(picked.Skip(1).OrderBy(id => id), UnitManager.Instance.FindPartyUserUnits().Where(u => u.leader != 1).Select(u => u.unitId).OrderBy(id => id));
            Assert.Equal(food, UserManager.Instance.FindUser().food);
            Tap("ButtonGoBattle");
            Assert.Equal(food - RequiredFood(1, 5), UserManager.Instance.FindUser().food);
            Assert.Equal("BattleView01", ViewName);
        }

        [Fact]
        public void ARandomPartyIsChargedOnOpenFoodThatIsShortIsBoughtWithRubiesInFullTheChosenLeaderIsKeptAndTheDecisionStartsTheBattle()
        {
            StartGame();
            int required = RequiredFood(10, 5);
            // 60 food short costs 2 rubies: one free ruby and one purchased one pay for 100 food
            SetUser(u => { u.food = required - 60; u.ruby = 1; u.purchasedRuby = 5; });
            // For a random party the food is charged when the view opens. Free rubies go first:
            // ruby 1 to 0 and purchasedRuby 5 to 4. Two rubies buy 100 food, so food becomes
            // required + 40, and paying required leaves 40.
            Open("PartyOrganizationView", 10, 5);
            string leader = UnitManager.Instance.FindLeaderUserUnit().userUnitName;
            // the first leader is picked at random: another unit is chosen
            string chosen = new[] { "Unit2", "Unit3" }.Select(unit => { Tap("UnitsRecord_0/" + unit); return TextOf("textLeaderUnitName"); }).First(name => name != leader);
            Tap("ButtonLeaderDecision");
            Tap("ButtonRandom");
            Tap("ButtonNormal");
            Assert.Equal("PartyOrganizationResultView", ViewName);
            // The leader chosen by tapping must still be the leader after the random party is
            // formed.
            Assert.Equal(chosen, UnitManager.Instance.FindLeaderUserUnit().userUnitName);
            var user = UserManager.Instance.FindUser();
            Assert.Equal(0, user.ruby);
            Assert.Equal(4, user.purchasedRuby);
            Assert.Equal(40, user.food);

            Tap("TutorialCloseButton");
            // After the refresh is invoked and the engine settles, the remaining refresh count is
            // shown.
            Find("ButtonRefresh").GetComponent<Button>().onClick.Invoke();
            EngineHost.Settle();
            Assert.Equal("あと2回まで", TextOf("RefreshNum"));
            Tap("ButtonDecision");
            Assert.Equal("BattleView01", ViewName);
        }

        [Fact]
        public void TheNurtureUnitIsChosenAndHomeShowsIt()
        {
            StartGame();
            // Any owned unit that is not the current nurture unit.
            var other = UnitManager.Instance.FindUserUnits().First(u => u.nurture != 1);
            Tap("ButtonChangeUnit");
            Assert.Equal("NurtureOrganizationView", ViewName);
            // The list rows are expected in FindUserUnits order, so the 1-based row is that index
            // plus one.
            int slot = UnitManager.Instance.FindUserUnits().FindIndex(u => u.unitId == other.unitId) + 1;
            Tap("UnitsRecord_0/Unit" + slot);
            Assert.Equal(other.userUnitName, TextOf("nameText"));
            Tap("ButtonLeaderDecision");
            Assert.Equal("HomeView", ViewName);
            Assert.Equal(other.unitId, UnitManager.Instance.FindNurtureUserUnit().unitId);
            Assert.Equal(other.userUnitName, TextOf("textUnitname"));
        }
    }
}
