/*
 * Plays the home menus through taps: the present box claims rewards into the user's stock, the
 * settings menu stores sound levels in PlayerPrefs and copies the user id, and the device view
 * syncs, issues a transfer code and loads another device's user with it. Give puts an unclaimed
 * reward straight into the user database for the box to list.
 */
using System.Linq;
using Entity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MenuRewardDeviceTests : GameTest
    {
        static void Give(int itemId, int num)
        {
            // removed = 0 and sync = 0 make it an unclaimed, unsynced reward.
            UserManager.Instance.SaveUserReward(new UserReward { userId = UserManager.Instance.FindUser().userId, rewardId = "gift-" + itemId, rewardName = "gift", itemId = itemId, itemNum = num, removed = 0, sync = 0, distTime = GameUtils.Now() });
        }

        [Fact]
        public void ThePresentBoxListsClaimsOneAndClaimsAllWithinTheCaps()
        {
            StartGame();
            Tap("ButtonReward");
            // A new game starts with one reward of 100 in the box, and claiming it gives 100 ruby.
            Assert.Equal("100", TextOf("scrollContents/buttonReward/paramRewardNum"));
            Tap("scrollContents/buttonReward/button");
            Assert.Equal(100, UserManager.Instance.FindUser().ruby);
            Assert.Empty(UserManager.Instance.FindUserRewardsByRemoved(0));

            Give((int)Const.ITEM_ID.FOOD, 500);
            Give((int)Const.ITEM_ID.GOLD, 200);
            Open("RewardView");
            Tap("buttonGetAll");
            // Claim-all takes the gold but leaves the food reward in the box, with food at 1000.
            Assert.Equal(200, UserManager.Instance.FindUser().gold);
            Assert.Equal(1000, UserManager.Instance.FindUser().food);
            Assert.Equal((int)Const.ITEM_ID.FOOD, Assert.Single(UserManager.Instance.FindUserRewardsByRemoved(0)).itemId);
            Tap("buttonModalCommit");
            Tap("ButtonReturn");
            Assert.Equal("HomeView", ViewName);
        }

        [Fact]
        public void TheMenuKeepsTheSoundSettingsShowsAndCopiesTheIdAndSyncs()
        {
            StartGame();
            // After the name is typed and the menu opens, the stored user has sync set to 1.
            Type("InputFieldPartyname", "Synced");
            Tap("ButtonSettingAndHelp");
            Assert.Equal("MenuView", ViewName);
            Assert.Equal(1, new GenericDao<User>().GetOne(DBManager.Instance.UserDb, "SELECT * FROM User LIMIT 1").sync);

            // Each BGM tap toggles bgm_value between 0 and 1 and mutes the loop source; SE is
            // stored under se_value the same way.
            Tap("buttonBGM");
            Assert.Equal(0f, PlayerPrefs.GetFloat("bgm_value", 1f));
            Assert.Equal("BGM OFF", TextOf("BGMStatusText"));
            Assert.Equal(0f, AudioManager.Instance.BGMLoopSource.volume);
            Tap("buttonSE");
            Assert.Equal(0f, PlayerPrefs.GetFloat("se_value", 1f));
            Tap("buttonBGM");
            Assert.Equal(1f, PlayerPrefs.GetFloat("bgm_value", 0f));

            Tap("buttonID");
            Assert.Equal(UserManager.Instance.FindUser().userId, TextOf("canvasInfo"));
            Tap("copyButton");
            Assert.Equal(UserManager.Instance.FindUser().userId, GUIUtility.systemCopyBuffer);

            Tap("buttonDevice");
            Assert.Equal("DeviceView", ViewName);
        }
    

        /// <summary>
        /// Reaches the device view from home through the settings menu.
        /// </summary>
        static void OpenDeviceView()
        {
            Tap("ButtonSettingAndHelp");
            Tap("buttonDevice");
            Assert.Equal("DeviceView", ViewName);
        }

        [Fact]
        public void DeviceTransferSyncsIssuesACodeAndLoadsTheOtherDevicesData()
        {
            StartGame();
            OpenDeviceView();
            Tap("buttonSync");
            Assert.Equal("同期が完了しました", TextOf("canvasLoadTitle"));
            Tap("buttonExchange");
            string code = TextOf("TextExId");
            string firstUser = TextOf("TextUserId");
            // The issued code is eight characters long and belongs to the user id shown beside it.
            Assert.Equal(8, code.Length);
            Tap("copyButton");
            Assert.Equal(code, GUIUtility.systemCopyBuffer);

            // another device: its own folder, its own new user
            SwitchDevice("second-device");
            StartGame();
            OpenDeviceView();
            // The second device starts a new user of its own, so a matching id afterwards proves
            // the load.
            Assert.NotEqual(firstUser, TextOf("TextUserId"));
            Type("InputFieldExUserId", firstUser);
            // A wrong code is tried first; the title text differs between the failed and the
            // successful load.
            Type("InputFieldExId", "wrong");
            Tap("buttonExLoad");
            Assert.Equal("読込に失敗しました", TextOf("canvasLoadTitle"));
            Type("InputFieldExId", code);
            Tap("buttonExLoad");
            Assert.Equal("読込が完了しました", TextOf("canvasLoadTitle"));
            // The load replaces the current user with the first device's, including its four
            // units.
            Assert.Equal(firstUser, UserManager.Instance.FindUser().userId);
            Assert.Equal(4, UnitManager.Instance.FindUserUnits().Count);

            // Return leads back to the menu.
            Tap("buttonReturn");
            Assert.Equal("MenuView", ViewName);
        }
    }
}
