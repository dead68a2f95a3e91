/*
 * Opens the store, notices, help, tips and gacha views from their callers with taps. It checks the
 * text and stored data each view produces. A purchase is tested twice: once without completion,
 * and once through StoreEvents.CompletePurchase, which stands in for the store reporting a paid
 * order. The help test swaps Console.Error to catch the logged OpenURL call. The gacha test pays
 * draws with rubies and checks new units, arousal on units already owned and medals. It also
 * checks that these stay after a restart.
 */
using System.IO;
using System.Linq;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The store, notices, help, tips and gacha views, opened from their callers through taps.</summary>
    public class StoreGachaTests : GameTest
    {

        [Fact]
        public void TheStoreAnswersUnpaidAndAPaidPurchaseAddsPurchasedRubiesAndIsSent()
        {
            StartGame();
            Tap("ButtonShop");
            Assert.Equal("StoreTypeView", ViewName);
            Tap("ButtonRubyStore");
            Assert.Equal("StoreView", ViewName);
            Assert.Equal("ルビー中", TextOf("rubypack002/PackName"));

            Tap("rubypack002/PackButton");
            // Tapping the pack with no completed purchase shows the not-purchased message and adds
            // no rubies.
            Assert.Equal("購入されませんでした", TextOf("textMessage"));
            Assert.Equal(0, UserManager.Instance.FindUser().purchasedRuby);

            StoreEvents.CompletePurchase(StoreAssets.RUBY_PACK_ID_002, "order-1");
            EngineHost.Settle();
            // Completing order-1 for pack 002 adds 1152 purchased rubies.
            Assert.Equal(1152, UserManager.Instance.FindUser().purchasedRuby);
            // Afterwards, neither FindUserPurchasesBySync(0) nor FindUserPurchasesBySync(1)
            // returns any record.
            Assert.Empty(UserManager.Instance.FindUserPurchasesBySync(0));
            Assert.Empty(UserManager.Instance.FindUserPurchasesBySync(1));
            Tap("ButtonReturn");
            Assert.Equal("HomeView", ViewName);
        }

        [Fact]
        public void NoticesAreListedNewestFirstAndOneOpens()
        {
            StartGame();
            Tap("ButtonNews");
            Assert.Equal("NoticeView", ViewName);
            var rows = Find("ScrollViewContents").GetComponentsInChildren<Button>().Select(b => b.name).ToList();
            var notices = UserManager.Instance.FindUserNoticeOrderByDistTimeDescWithLimit(20);
            // Row buttons are named notice_ plus the id and must match, in order, the newest-first
            // list of at most 20 notices.
            Assert.Equal(notices.Select(n => "notice_" + n.noticeId), rows);
            Assert.True(notices.First().distTime >= notices.Last().distTime);
            Tap(rows.Last());
            Assert.Equal(notices.Last().content, TextOf("textContent"));
            Tap("ButtonReturn");
            Assert.Equal("HomeView", ViewName);
        }

        [Fact]
        public void HelpOpensTheMenusAddressAndTipsOpenAListOfATipType()
        {
            StartGame();
            Tap("ButtonSettingAndHelp");
            var log = new StringWriter();
            var stderr = System.Console.Error;
            // The test expects the OpenURL call to be logged to Console.Error, so stderr is
            // swapped for a StringWriter and restored in finally.
            System.Console.SetError(log);
            try { Tap("buttonAgreement"); } finally { System.Console.SetError(stderr); }
            Assert.Equal("HelpView", ViewName);
            Assert.Contains("OpenURL http://terms.example/termsservice/", log.ToString());
            Tap("ButtonReturn");
            Assert.Equal("MenuView", ViewName);

            Tap("buttonTips");
            Assert.Equal("TipsView", ViewName);
            Assert.Equal("Quests", TextOf("tipType_2/title"));
            Tap("tipType_2/button");
            var list = Find("CanvasTips/content");
            // Tip type 2 lists two entries.
            Assert.Equal(2, list.transform.childCount);
            Tap("CanvasTips/content/tipButton");
            Assert.Equal("Quests", TextOf("CanvasTips/imageModal/titleText"));
            Tap("CanvasTips/closeButotn");
            Assert.False(Shown("CanvasTips"));
            Tap("ButtonReturn");
            Assert.Equal("MenuView", ViewName);
        }

        /// <summary>
        /// Creates each gacha unit from 12 to 15, then stores the given arousal on it through
        /// userUnitDao.
        /// </summary>
        static void SetGachaUnitsArousal(int arousal)
        {
            for (int unitId = 12; unitId <= 15; unitId++)
            {
                UnitManager.Instance.CreateUserUnit(unitId);
                var unit = UnitManager.Instance.FindUserUnitByUnitId(unitId);
                unit.arousal = arousal;
                UnitManager.Instance.userUnitDao.Put(DBManager.Instance.UserDb, unit);
            }
        }

        /// <summary>
        /// Total arousal over units with an id of 12 or more, which are the gacha units here.
        /// </summary>
        static int GachaArousal() { return UnitManager.Instance.FindUserUnits().Where(u => u.unitId >= 12).Sum(u => (int)u.arousal); }

        [Fact]
        public void AGachaDrawIsPaidAddsANewUnitTurnsOwnedOnesIntoArousalOrMedalsAndKeepsThemAfterARestart()
        {
            StartGame();
            // 6000 rubies pay for two single draws of 500 each and one multi draw of 5000, ending
            // at 0.
            SetUser(u => { u.ruby = 6000; u.medal = 0; });
            Tap("ButtonScout");
            Tap("ButtonGachaScout");
            Assert.Equal("GachaView", ViewName);
            // The contents list shows entry 13 as Ranger.
            Tap("gacha_1/contentsButton");
            Tap("13");
            Assert.Equal("Ranger", TextOf("canvasContents/nameText"));
            Tap("canvasContents/backButton");

            Tap("gacha_1/rubyButton");
            Tap("buttonModalSingle");
            Assert.Equal("GachaEffectView", ViewName);
            // The effect view runs until it switches to the result view, with 30 as the RunUntil
            // limit.
            Assert.True(EngineHost.RunUntil(() => ViewName == "GachaResultView", 30));
            EngineHost.Settle();
            Assert.Equal(5500, UserManager.Instance.FindUser().ruby);
            // Four starting units plus the one drawn make 5.
            Assert.Equal(5, UnitManager.Instance.FindUserUnits().Count);

            // All four gacha units are now owned at arousal 0, so the next draw hits an owned unit
            // and adds 1 arousal.
            SetGachaUnitsArousal(0);
            Tap("oneMoreButton");
            Tap("buttonModalSingle");
            Assert.True(EngineHost.RunUntil(() => ViewName == "GachaResultView", 30));
            EngineHost.Settle();
            Assert.Equal(1, GachaArousal());
            Assert.Equal("ユニット覚醒！", TextOf("oneButtonTitle"));

            // With every gacha unit at arousal 5, the total stays 20. Each of the multi draw's 11
            // results turns into medals, so the total lies between 11 times the rarity 2 and
            // rarity 5 exchange values.
            SetGachaUnitsArousal(5);
            Tap("oneMoreButton");
            Tap("buttonModalMulti");
            Assert.True(EngineHost.RunUntil(() => ViewName == "GachaResultView", 60));
            EngineHost.Settle();
            var user = UserManager.Instance.FindUser();
            Assert.Equal(0, user.ruby);
            Assert.Equal(20, GachaArousal());
            Assert.InRange((long)user.medal, 11 * GameUtils.ExchangeUnitRarityToMedal(2), 11 * GameUtils.ExchangeUnitRarityToMedal(5));
            long medal = (long)user.medal;

            // A restart must keep the medal count.
            StartGame();
            Assert.Equal(medal, (long)UserManager.Instance.FindUser().medal);

            Open("GachaView");
            // With no coins, the coin draw sends the player to the store, and returning goes back
            // to the gacha view.
            Tap("gacha_1/bcoinButton");
            Tap("buttonModalSingle");
            Assert.Equal("StoreView", ViewName);
            Tap("ButtonReturn");
            Assert.Equal("GachaView", ViewName);
        }
    }
}
