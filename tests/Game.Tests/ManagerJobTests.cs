/*
 * Runs the game's manager singletons through xUnit facts and checks what they leave in
 * PlayerPrefs, the user database and the persistent folder. The first fact drives master-data
 * downloads against the served archive files. Every later fact calls StartGame first and then
 * calls manager methods directly or through Run, with EngineHost.Settle called where saved data
 * must be read back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Entity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The managers' jobs, each against the server stand-in and a fresh persistent folder.</summary>
    public class ManagerJobTests : GameTest
    {
        [Fact]
        public void MasterDataIsDownloadedOnceForEachVersion()
        {
            // Server is read once here, before the reflection below reads its private filesDir
            // field to find the served archive.
            _ = Server;
            // a download cut short does not unpack: its version is not kept, so the next start fetches it again
            string served = Path.Combine((string)typeof(GameServer.Server).GetField("filesDir", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Server), "master.db.7z");
            // The full archive bytes are kept so the served file can be put back after the
            // truncated run.
            byte[] archive = File.ReadAllBytes(served);
            // Only the first half is served, for example 1000 bytes become the first 500, so
            // unpacking cannot finish.
            File.WriteAllBytes(served, archive.Take(archive.Length / 2).ToArray());
            // The finally block restores the full archive even if Run throws, so the later steps
            // in this test download a complete file.
            try { Run(AppDataManager.Instance.GetAppDataInfo()); }
            finally { File.WriteAllBytes(served, archive); }
            // DBVERSION still reads the default 0, showing the cut-short download stored no
            // version.
            Assert.Equal(0, PlayerPrefs.GetInt("DBVERSION", 0));

            // an archive and its backup left by an earlier failed write
            File.WriteAllText(Path.Combine(PersistentPath, "master.db.7z"), "partial");
            // Both the partial archive and its .old copy are left in place to check that leftover
            // files do not block the next download.
            File.WriteAllText(Path.Combine(PersistentPath, "master.db.7z.old"), "old");
            Run(AppDataManager.Instance.GetAppDataInfo());
            // With the full archive served, the version becomes 1 and the unpacked master data
            // yields 16 unit ids.
            Assert.Equal(1, PlayerPrefs.GetInt("DBVERSION", 0));
            Assert.Equal(16, UnitManager.Instance.FindUnitIds().Count);

            // The local archive is removed before the third run, so any new copy could only come
            // from another download.
            File.Delete(Path.Combine(PersistentPath, "master.db.7z"));
            Run(AppDataManager.Instance.GetAppDataInfo());
            // No archive reappears, because version 1 is already kept and the third run fetches
            // nothing.
            Assert.False(File.Exists(Path.Combine(PersistentPath, "master.db.7z")));
        }

        [Fact]
        public void FirstRunCreatesTheUserThePresentAndTheDefaultParty()
        {
            StartGame();
            var user = UserManager.Instance.FindUser();
            Assert.Equal(UserManager.Instance.FindUserKey().userId, user.userId);
            // The stored user key matches the user and is marked synced as soon as the first run
            // ends.
            Assert.Equal(1, UserManager.Instance.FindUserKey().sync);
            Assert.NotNull(GameDataManager.GetToken());
            // Exactly one present exists, and it is the ruby item.
            var present = Assert.Single(UserManager.Instance.FindUserRewards());
            Assert.Equal((int)Const.ITEM_ID.RUBY, present.itemId);

            var units = UnitManager.Instance.FindUserUnits();
            // The default party has four units, with exactly one leader and one nurture unit, all
            // marked synced.
            Assert.Equal(4, units.Count);
            Assert.Single(units, u => u.leader == 1);
            Assert.Single(units, u => u.nurture == 1);
            Assert.All(units, u => Assert.Equal(1, u.sync));
        }

        [Fact]
        public void PushUserAllSendsEveryUnsentPartAndMarksItSynced()
        {
            StartGame();
            // A reward saved with sync 0 and a new quest give PushUserAll unsent rows to send.
            UserManager.Instance.SaveUserReward(new UserReward { userId = UserManager.Instance.FindUser().userId, rewardId = "r", itemId = 5, itemNum = 10, removed = 0, sync = 0 });
            UserManager.Instance.PutUserQuest(5, 1);
            // Run is expected to give back 4 for this push.
            Assert.Equal(4, Run(UserManager.Instance.PushUserAll()));
            Assert.Empty(UserManager.Instance.FindUserRewardsBySync(0));
            Assert.Empty(UserManager.Instance.FindUserQuestsBySync(0));
            // The User row is read straight from UserDb so its sync flag is checked as stored, not
            // as cached by a manager.
            Assert.Equal(1, new GenericDao<User>().GetOne(DBManager.Instance.UserDb, "SELECT * FROM User LIMIT 1").sync);
        }

        [Fact]
        public void DeviceTransferBringsTheFirstDevicesUserAndUnits()
        {
            StartGame();
            var first = UserManager.Instance.FindUser().userId;
            var firstUnits = UnitManager.Instance.FindUserUnits().Select(u => u.unitId).OrderBy(i => i).ToList();
            Assert.Equal(4, Run(UserManager.Instance.PushUserAll()));
            // The exchange id and user id come from the item in CreateExId's JSON response.
            var exchange = JsonMapper.ToObject<ResponseItem<UserDeviceExchange>>(((HTTP.Request)Run(UserManager.Instance.CreateExId())).response.Text).item;

            // a fresh device
            SwitchDevice("second-device");
            StartGame();
            Assert.NotEqual(first, UserManager.Instance.FindUser().userId);
            // A wrong exchange id must get a non-200 status before the real one is tried.
            var wrong = (HTTP.Request)Run(UserManager.Instance.LoadUserDataFromExUserIdAndExId(first, "wrong"));
            Assert.NotEqual(200, wrong.response.status);

            var got = (HTTP.Request)Run(UserManager.Instance.LoadUserDataFromExUserIdAndExId(exchange.userId, exchange.exId));
            UserManager.Instance.ExchangeUserData(JsonMapper.ToObject<ResponseItem<UserAll>>(got.response.Text).item);
            // Settle runs after ExchangeUserData so the replaced user, key and units are saved
            // before they are read.
            EngineHost.Settle();
            Assert.Equal(first, UserManager.Instance.FindUser().userId);
            Assert.Equal(first, UserManager.Instance.FindUserKey().userId);
            // Unit ids are sorted on both sides, so only the set of units is compared, not their
            // order.
            Assert.Equal(firstUnits, UnitManager.Instance.FindUserUnits().Select(u => u.unitId).OrderBy(i => i).ToList());
        }

        [Fact]
        public void NoticesAndRewardsKeepOnlyWhatIsDistributedAndNotEnded()
        {
            StartGame();
            Run(AppDataManager.Instance.GetNotices());
            // Only notice 1 is kept from the fetched notices.
            Assert.Equal(new int?[] { 1 }, UserManager.Instance.FindUserNoticeOrderByDistTimeDescWithLimit(10).Select(n => n.noticeId).ToArray());
            Run(AppDataManager.Instance.GetCommonRewards());
            Assert.DoesNotContain(UserManager.Instance.FindUserRewards(), r => r.rewardId == "launch");
            // Backdating creationTime changes what GetCommonRewards grants: before it no "launch"
            // reward is given, after it item ids 1 and 5 are.
            UserManager.Instance.FindUser().creationTime = 1420000000;
            Run(AppDataManager.Instance.GetCommonRewards());
            var rewards = UserManager.Instance.FindUserRewards().Where(r => r.rewardId == "launch").Select(r => r.itemId).OrderBy(i => i).ToArray();
            Assert.Equal(new int?[] { 1, 5 }, rewards);
            Assert.DoesNotContain(UserManager.Instance.FindUserRewards(), r => r.rewardId == "old-event" || r.rewardId == "next-event");
            Run(AppDataManager.Instance.GetCommonRewards());
            // A third fetch leaves two "launch" rewards, so common rewards are not granted twice.
            Assert.Equal(2, UserManager.Instance.FindUserRewards().Count(r => r.rewardId == "launch"));
            Run(AppDataManager.Instance.GetPersonalRewards());
            // After personal rewards are fetched, the reward count is 3.
            Assert.Equal(3, UserManager.Instance.CountUserReward());
        }

        [Fact]
        public void QuestClearGivesFirstClearAndComboRewardsOnce()
        {
            StartGame();
            var first = UserManager.Instance.GetBattleReward(3, 5, 30);
            // The first clear of quest 3 in group 5 pays 40 SMEDAL and some gold.
            Assert.Contains(first, r => r.itemId == (int)Const.ITEM_ID.SMEDAL && r.itemNum == 40);
            Assert.Contains(first, r => r.itemId == (int)Const.ITEM_ID.GOLD);
            // SyncSaveUserQuest takes the group first and the quest second, the reverse of
            // GetBattleReward's first two arguments.
            UserManager.Instance.SyncSaveUserQuest(5, 3);
            EngineHost.Settle();
            Assert.NotNull(UserManager.Instance.FindUserQuest(5, 3));
            var again = UserManager.Instance.GetBattleReward(3, 5, 0);
            Assert.DoesNotContain(again, r => r.itemId == (int)Const.ITEM_ID.SMEDAL);
        }

        [Fact]
        public void LevelUpsPayWithRubiesWhenGoldIsShort()
        {
            StartGame();
            var user = UserManager.Instance.FindUser();
            // With no gold and no medals, level-ups can only be paid with rubies.
            user.gold = 0;
            user.ruby = 1000;
            user.medal = 0;
            Assert.True(UserManager.Instance.LevelUpParty(ref user));
            Assert.Equal(2, UserManager.Instance.FindUser().partyLevel);
            Assert.True(UserManager.Instance.FindUser().ruby < 1000);

            var unit = UnitManager.Instance.FindNurtureUserUnit();
            int rubyBefore = user.ruby.Value;
            Assert.True(UnitManager.Instance.LevelUpUnit(ref user, ref unit));
            Assert.Equal(2, UnitManager.Instance.FindNurtureUserUnit().level);
            Assert.True(user.ruby < rubyBefore);

            // With medal still 0, tactic level-up and arousal both return false; after medal is
            // raised to 10000 both succeed.
            Assert.False(UnitManager.Instance.LeveUpTactic(ref user, ref unit));
            Assert.False(UnitManager.Instance.DoArousal(ref user, ref unit));
            user.medal = 10000;
            Assert.True(UnitManager.Instance.LeveUpTactic(ref user, ref unit));
            Assert.True(UnitManager.Instance.DoArousal(ref user, ref unit));
            var saved = UnitManager.Instance.FindNurtureUserUnit();
            Assert.Equal(2, saved.tacticLevel);
            Assert.Equal(1, saved.arousal);
            Assert.True(UserManager.Instance.FindUser().medal < 10000);
        }

        [Fact]
        public void GachaGivesNewUnitsAndTurnsDuplicatesIntoArousal()
        {
            StartGame();
            var user = UserManager.Instance.FindUser();
            user.ruby = 100;
            var results = UnitManager.Instance.GetCharaFromGacha(1, 3);
            // Drawn units come only from ids 12 to 15.
            Assert.All(results, r => Assert.Contains(r.UnitId, new[] { 12, 13, 14, 15 }));
            // Two draws of the same unit show that the first is new and the second turns into
            // arousal.
            var draw = new List<GachaResult> { new GachaResult { UnitId = 13 }, new GachaResult { UnitId = 13 } };
            StoreManager.Instance.CreateCharaFromGacha(draw);
            Assert.True(draw[0].IsNew);
            Assert.False(draw[1].IsNew);
            Assert.True(draw[1].IsArousal);
            Assert.Equal(1, UnitManager.Instance.FindUserUnitByUnitId(13).arousal);
            // Reducing 150 rubies from 100 leaves 0.
            StoreManager.Instance.ReduceRuby(150);
            Assert.Equal(0, UserManager.Instance.FindUser().ruby);
        }

        [Fact]
        public void QuestAndTrainingBattlesGetTheirModelUnits()
        {
            StartGame();
            // The quest call yields two waves of three units each, and each wave ends with unit 6.
            var quest = UnitManager.Instance.CreateQuestUnits(6, 5, 3, 2, 3, false);
            Assert.Equal(2, quest.Count);
            Assert.All(quest.Values, wave => Assert.Equal(3, wave.Count));
            Assert.All(quest.Values, wave => Assert.Equal(6, wave.Last().UnitId));
            var training = UnitManager.Instance.CreateTrainingQuestUnits(5, 2, 3, 1, 2);
            Assert.Equal(2, training[1].Count);
            Assert.Equal(4, UnitManager.Instance.CreateUserPartyModelUnits().Count);
        }

        [Fact]
        public void PushRegistrationAndAdRewardsRun()
        {
            StartGame();
            // One engine step plus Settle lets registration finish before its stored id and send
            // flag are checked.
            EngineHost.RunFor(1);
            EngineHost.Settle();
            Assert.NotEqual("0", PlayerPrefs.GetString("REGISTRATION_ID", "0"));
            Assert.Equal(1, PlayerPrefs.GetInt("REGISTRATION_ID_SEND_FLAG", 0));
            bool watched = false;
            // watched is asserted right after Show returns, so the first callback must run during
            // Show.
            UnityAdsManager.Instance.Show(() => watched = true, () => { });
            Assert.True(watched);
        }
    }
}
