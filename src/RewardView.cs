/*
 * Shows the player's unclaimed rewards and applies them to the user record, either one at a time
 * or all at once. On every open or resume, Load clears the scroll list, reloads the rewards whose
 * removed flag is 0 through LoadUserReward, and builds one button per ruby, medal, small-medal,
 * food or gold reward. Claiming adds the amount to the user, sets the reward's removed flag to 1,
 * and saves both through UserManager. Food and gold are checked against a cap that depends on
 * party level. Two shared dialogs report results: canvasModal for messages and canvasResources to
 * confirm receiving past the cap.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Entity;

public class RewardView: View
{
    /// <summary>
    /// Row prefab; Load adds one copy of it under scrollContents for each listed reward.
    /// </summary>
    [SerializeField]
    GameObject buttonReward;

    /// <summary>
    /// Parent of the reward rows; Load destroys all of its children before it rebuilds the list.
    /// </summary>
    [SerializeField]
    GameObject scrollContents;

    /// <summary>
    /// LoadUserReward shows this only while unclaimed rewards exist and shows boxAllGet otherwise.
    /// </summary>
    [SerializeField]
    GameObject buttonGetAll;

    /// <summary>
    /// Shared message dialog, used both for the bulk-claim result and for the food or gold limit
    /// notice.
    /// </summary>
    [SerializeField]
    GameObject canvasModal;

    [SerializeField]
    Text textModalTitle;

    [SerializeField]
    Text textModalInfo;

    /// <summary>
    /// Label on the modal's commit button; set to "OK" for messages, and set to a gold amount while
    /// gold rows are built.
    /// </summary>
    [SerializeField]
    Text textReward;

    [SerializeField]
    Button buttonModalClose;

    [SerializeField]
    Button buttonModalCommit;

    [SerializeField]
    GameObject buttonIcon;

    [SerializeField]
    GameObject boxAllGet;

    [SerializeField]
    Button buttonReturnHome;

    /// <summary>
    /// Confirmation dialog shown when a single food or gold reward would push the total past its
    /// cap.
    /// </summary>
    [SerializeField]
    GameObject canvasResources;

    [SerializeField]
    Button resourcesCommit;

    [SerializeField]
    Button resourcesCancel;

    [SerializeField]
    GameObject resourecesIcon;

    /// <summary>
    /// Shows the current amount against the cap as "current / max".
    /// </summary>
    [SerializeField]
    Text hasText;

    [SerializeField]
    Text getText;

    [SerializeField]
    Text infoText;

    [SerializeField]
    Text titleText;

    /// <summary>
    /// 未受け取りのユーザ報酬一覧
    /// </summary>
    List<UserReward> userRewards;

    /// <summary>
    /// Runs once on load, so the camera, scaler and home-button wiring are done before any OnOpen.
    /// </summary>
    void Awake ()
    {
        /*Canvasに対してカメラがない場合、解像度の問題が発生するのでここで制御*/
        GameObject[] canvases = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");
        foreach(GameObject c in canvases)
        {
            c.GetComponent<Canvas>().worldCamera = Camera.main;
        }

        // Height over width; for example 2048/1536 gives 1.333, which falls in the window below.
        // 1136/852 gives the same ratio.
        float screenRate = (float)Screen.height / (float)Screen.width;
        if(screenRate > 1.32f && screenRate < 1.34f)
        {
            foreach(GameObject c in canvases)
            {
                c.GetComponent<CanvasScaler>().referenceResolution = new Vector2(852f, 1136f);
            }
        }
        /*Canvasに対してカメラがない場合、解像度の問題が発生するのでここで制御*/

        GameObject buttonHome = GameObject.FindGameObjectWithTag("ButtonReturn");
        // Both the tagged return button and buttonReturnHome go to HomeView through CleanLoad.
        buttonHome.GetComponent<Button>().onClick.AddListener(
            () => ViewLoader.Instance.CleanLoad("HomeView")
        );

        buttonReturnHome.onClick.AddListener(
            () => ViewLoader.Instance.CleanLoad("HomeView")
        );
    }

    /// <summary>
    /// ユーザ情報を保存する
    /// </summary>
    void SaveUser (User user)
    {
        // Sets sync to 0 before handing the user to SyncSaveUser.
        user.sync = 0;
        SingletonMonoBehaviourFast <UserManager> .Instance.SyncSaveUser(user);
    }

    /// <summary>
    /// ユーザ報酬情報を保存する
    /// </summary>
    void SaveUserReward (UserReward userReward)
    {
        // Same as SaveUser: sync is cleared first, then the reward goes to
        // UserManager.SyncSaveUserReward.
        userReward.sync = 0;
        SingletonMonoBehaviourFast<UserManager>.Instance.SyncSaveUserReward(userReward);
    }

    #region View Events
    /// <summary>
    /// Logs the screen hit only on first open; a resume reloads without logging.
    /// </summary>
    protected override void OnOpen (params object[] parameters)
    {
        GoogleAnalytics.Client.SendScreenHit(this.GetType().FullName);

        Load(parameters);
    }

    /// <summary>
    /// Rebuilds the list on resume, so rewards claimed elsewhere no longer appear.
    /// </summary>
    protected override void OnResume (params object[] parameters)
    {
        Load(parameters);
    }
    #endregion

    /// <summary>
    /// ユーザ報酬情報を読み込む
    /// </summary>
    private void LoadUserReward ()
    {
        // Replaces the cached list with rewards whose removed flag is 0. This runs after every
        // claim, so the get-all button and the empty box track what is left.
        userRewards = SingletonMonoBehaviourFast<UserManager>.Instance.FindUserRewardsByRemoved(0);
        if (userRewards == null || userRewards.Count == 0)
        {
            boxAllGet.SetActive(true);
            buttonGetAll.SetActive(false);
        }
        else
        {
            boxAllGet.SetActive(false);
            buttonGetAll.SetActive(true);
        }
    }

    /// <summary>
    /// 画面を読み込む前に、初期化を行う
    /// </summary>
    void Load (params object[] parameters)
    {
        // Input is turned off while rows are destroyed and rebuilt, and turned back on at the end
        // of Load.
        GameUtils.SetActivationOfEventSystem(false);

        /*ログの初期化*/
        List<GameObject> children = scrollContents.FindChildren();
        foreach (GameObject child in children)
        {
            // Rows from the previous Load would otherwise stay on screen next to the new ones.
            Object.Destroy(child);
        }
        // Clearing here is followed by LoadUserReward, which assigns a fresh list.
        if (userRewards != null)
        {
            userRewards.Clear();
        }
        /*ログの初期化*/

        /*モーダルの×ボタンが押下された動作*/
        buttonModalClose.onClick.RemoveAllListeners();
        // Load runs on every open and resume. Removing the old listeners first keeps each reload
        // from adding another handler and playing the sound several times per click.
        buttonModalClose.onClick.AddListener(() => 
        {
            SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_cancel");
            canvasModal.SetActive(false);
        });
        /*モーダルの×ボタンが押下された動作*/

        /*受け取り確認モーダルの×ボタンが押下された動作*/
        resourcesCancel.onClick.RemoveAllListeners();
        // The confirmation dialog's cancel only hides it, so the reward and the user stay
        // unchanged.
        resourcesCancel.onClick.AddListener(() =>
        {
            SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_cancel");
            canvasResources.SetActive(false);
        });
        /*受け取り確認モーダルの×ボタンが押下された動作*/

        LoadUserReward();

        /*全受け取り押下時の処理*/
        GameObject getAllButton = buttonGetAll.GetComponent<Button>().gameObject;
        // Cleared for the same reason as the modal buttons: to avoid stacked handlers after
        // repeated loads.
        getAllButton.GetComponent<Button>().onClick.RemoveAllListeners();
        getAllButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Nothing to claim means no user fetch, no save and no modal.
            if (userRewards == null || userRewards.Count <= 0)
            {
                return;
            }
            int countNotReceive = 0;
            int countReceive = 0;
            // The user is fetched once; every increment in the loop goes to this one object, which
            // is saved once after the loop.
            User user = SingletonMonoBehaviourFast<UserManager>.Instance.FindUser();
            foreach (UserReward userReward in userRewards)
            {
                // The list holds only removed-0 rewards when loaded, but rows claimed one by one
                // since then are flagged in place and are skipped here.
                if (userReward.removed == 1)
                {
                    continue;
                }
                // Each case that claims sets removed to 1 and sync to 0 directly, because the save
                // below goes straight to UserManager and not through SaveUserReward.
                switch (userReward.itemId.Value) //入手アイテム管理
                {
                    //ルビーの場合ユーザ情報のみを更新
                    case (int)Const.ITEM_ID.RUBY:
                        // Ruby, medal and small medal have no cap, so they are always received.
                        user.ruby = user.ruby + userReward.itemNum;
                        SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(this.GetType().FullName, "Reward", "ruby", 1);
                        countReceive++;

                        userReward.removed = 1;
                        userReward.sync = 0;
                        break;
                    //メダルの場合ユーザ情報のみを更新
                    case (int)Const.ITEM_ID.MEDAL:
                        user.medal = user.medal + userReward.itemNum;
                        SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(this.GetType().FullName, "Reward", "medal", 1);
                        countReceive++;

                        userReward.removed = 1;
                        userReward.sync = 0;
                        break;
                    //小メダルの場合ユーザ情報のみを更新
                    case (int)Const.ITEM_ID.SMEDAL:
                        user.smedal = user.smedal + userReward.itemNum;
                        SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(this.GetType().FullName, "Reward", "smedal", 1);
                        countReceive++;

                        userReward.removed = 1;
                        userReward.sync = 0;
                        break;
                    //フードの場合ユーザ情報を更新と上限値チェック
                    case (int)Const.ITEM_ID.FOOD:
                        // The food cap comes from the user's party level and is read on each food
                        // reward, so earlier rewards in the same pass count toward it.
                        int maxFood = SingletonMonoBehaviourFast<UserManager>.Instance.GetMaxFood(user.partyLevel.Value);
                        //すでに未収得フードが最大値設定値に達している場合処理しない
                        if (user.food == maxFood)
                        {
                            // A food reward that is not received keeps removed at 0 and stays in
                            // the list for a later claim.
                            countNotReceive++;
                        }
                        //所持フードに獲得後チャージするフード数を足した値が所持上限量を超えるか判定
                        else if (user.food + userReward.itemNum > maxFood)
                        {
                            // Bulk claim never takes part of a reward. With food 90, cap 100 and a
                            // reward of 20, 110 > 100, so it is skipped. A reward of 10 reaches
                            // exactly 100 and is received.
                            countNotReceive++;
                        }
                        else
                        {
                            user.food = user.food + userReward.itemNum;
                            SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(this.GetType().FullName, "Reward", "food", 1);
                            userReward.removed = 1;
                            userReward.sync = 0;
                            countReceive++;
                        }
                        break;
                    //ゴールドの場合ユーザ情報を更新と上限値チェック
                    case (int)Const.ITEM_ID.GOLD:
                        // Gold follows the same rules as food, using GetMaxGold and user.gold.
                        int maxGold = SingletonMonoBehaviourFast<UserManager>.Instance.GetMaxGold(user.partyLevel.Value);
                        //すでに未収得ゴールドが最大値設定値に達している場合処理しない
                        if (user.gold == maxGold)
                        {
                            countNotReceive++;
                        }
                        //所持ゴールドに獲得後チャージするゴールド数を足した値が所持上限量を超えるか判定
                        else if (user.gold + userReward.itemNum > maxGold)
                        {
                            // With gold 950, cap 1000 and a reward of 100, the reward is counted
                            // as not received and stays listed.
                            countNotReceive++;
                        }
                        else
                        {
                            user.gold = user.gold + userReward.itemNum;
                            SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(this.GetType().FullName, "Reward", "gold", 1);
                            userReward.removed = 1;
                            userReward.sync = 0;
                            countReceive++;
                        }
                        break;
                    // Item ids outside the five known kinds are neither counted nor flagged, so
                    // they stay unclaimed.
                    default:
                        break;
                }
                // Every non-removed reward is saved on each pass, including skipped ones whose
                // fields did not change.
                SingletonMonoBehaviourFast<UserManager>.Instance.SaveUserReward(userReward);
            }
            // One sync call covers all rewards saved in the loop.
            SingletonMonoBehaviourFast <UserManager> .Instance.SyncUserRewards();

            // The user is saved once, with all received amounts already added.
            SaveUser(user);

            // The title reports how many items were received; the info line is filled only when
            // some were left behind.
            textModalTitle.text = countReceive + "個のアイテムを受け取りました";
            if (countNotReceive > 0)
            {
                textModalInfo.text = countNotReceive + "個のアイテムが\n受け取れませんでした";
            }
            else
            {
                textModalInfo.text = string.Empty;
            }
            // Confirming closes the modal and calls Load with no parameters, which rebuilds the
            // list without the claimed rows.
            buttonModalCommit.onClick.RemoveAllListeners();
            buttonModalCommit.onClick.AddListener(() =>
            {
                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_decision");
                canvasModal.SetActive(false);
                Load();
            });
            // The close button is hidden, so only the commit button dismisses this result.
            buttonModalClose.gameObject.SetActive(false);

            GameUtils.ChangeSprite(buttonModalCommit.gameObject, "Sprites/btn_d_2", "btn_d_2");
            GameUtils.ChangeSprite(buttonIcon, "Sprites/ok", "ok");

            textReward.text = "OK";
            
            // Refreshes the get-all button and empty box before the result modal appears.
            LoadUserReward();
            canvasModal.SetActive(true);
        });
        /*全受け取り押下時の処理*/

        /*ボタンのリストアップ*/
        foreach (UserReward userReward in userRewards)
        {
            // Rewards already claimed in this session are still in the list and get no row.
            if (userReward.removed == 1)
            {
                continue;
            }

            // A local declared inside the loop body gives each click listener its own reward to
            // capture.
            UserReward tmpReward = userReward;
            switch (userReward.itemId.Value)
            {
                //ルビーの場合ユーザ情報のみを更新
                case (int)Const.ITEM_ID.RUBY:
                    // Ruby row: it shows the reward name, the ruby sprite and the amount; clicking
                    // claims it at once.
                    ButtonReward rubyRewardButton =
                        scrollContents.AddChild(buttonReward)
                            .GetComponent<ButtonReward>();

                    rubyRewardButton.paramTitle.text = userReward.rewardName;
                    GameUtils.ChangeSprite(rubyRewardButton.paramIcon.gameObject, "Sprites/ruby", "ruby");
                    rubyRewardButton.paramRewardNum.text = userReward.itemNum.ToString();

                    // The user is fetched when the button is clicked, not when the row is built,
                    // so the amount is added to the current totals.
                    rubyRewardButton.button.onClick.AddListener(() =>
                    {
                        User user = SingletonMonoBehaviourFast<UserManager>.Instance.FindUser();
                        user.ruby = user.ruby + tmpReward.itemNum;

                        tmpReward.removed = 1;
                        SaveUserReward(tmpReward);
                        SaveUser(user);

                        // The row is removed directly, without a full Load, and LoadUserReward
                        // then updates the get-all state.
                        Object.Destroy(rubyRewardButton.gameObject);
                        SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(this.GetType().FullName, "Reward", "ruby", 1);
                        LoadUserReward();
                    });
                    break;
                //メダルの場合ユーザ情報のみを更新
                case (int)Const.ITEM_ID.MEDAL:
                    // Medal row, built the same way as the ruby row but adding to user.medal.
                    ButtonReward medalRewardButton =
                        scrollContents.AddChild(buttonReward)
                            .GetComponent<ButtonReward>();

                    medalRewardButton.paramTitle.text = userReward.rewardName;
                    GameUtils.ChangeSprite(medalRewardButton.paramIcon.gameObject, "Sprites/medal", "medal");
                    medalRewardButton.paramRewardNum.text = userReward.itemNum.ToString();

                    medalRewardButton.button.onClick.AddListener(() =>
                    {
                        User user = SingletonMonoBehaviourFast<UserManager>.Instance.FindUser();
                        user.medal = user.medal + tmpReward.itemNum;

                        tmpReward.removed = 1;
                        SaveUserReward(tmpReward);
                        SaveUser(user);

                        Object.Destroy(medalRewardButton.gameObject);
                        SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(this.GetType().FullName, "Reward", "medal", 1);
                        LoadUserReward();
                    });
                    break;
                //小メダルの場合ユーザ情報のみを更新
                case (int)Const.ITEM_ID.SMEDAL:
                    // Small-medal row, built the same way but adding to user.smedal.
                    ButtonReward s_medalRewardButton =
                        scrollContents.AddChild(buttonReward)
                            .GetComponent<ButtonReward>();

                    s_medalRewardButton.paramTitle.text = userReward.rewardName;
                    GameUtils.ChangeSprite(s_medalRewardButton.paramIcon.gameObject, "Sprites/s_medal", "s_medal");
                    s_medalRewardButton.paramRewardNum.text = userReward.itemNum.ToString();

                    s_medalRewardButton.button.onClick.AddListener(() =>
                    {
                        User user = SingletonMonoBehaviourFast<UserManager>.Instance.FindUser();
                        user.smedal = user.smedal + tmpReward.itemNum;

                        tmpReward.removed = 1;
                        SaveUserReward(tmpReward);
                        SaveUser(user);

                        Object.Destroy(s_medalRewardButton.gameObject);
                        SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(this.GetType().FullName, "Reward", "smedal", 1);
                        LoadUserReward();
                    });
                    break;
                //フードの場合ユーザ情報を更新と上限値チェック
                case (int)Const.ITEM_ID.FOOD:
                    // Food row; its click goes down one of three branches based on the current
                    // food and the cap.
                    ButtonReward foodRewardButton =
                        scrollContents.AddChild(buttonReward)
                            .GetComponent<ButtonReward>();

                    foodRewardButton.paramTitle.text = userReward.rewardName;
                    GameUtils.ChangeSprite(foodRewardButton.paramIcon.gameObject, "Sprites/food", "food");
                    foodRewardButton.paramRewardNum.text = userReward.itemNum.ToString();

                    foodRewardButton.button.onClick.AddListener(() =>
                    {
                        User user = SingletonMonoBehaviourFast<UserManager>.Instance.FindUser();
                        // The cap is read at click time, so a party-level change since Load is
                        // taken into account.
                        int maxFood = SingletonMonoBehaviourFast<UserManager>.Instance.GetMaxFood(user.partyLevel.Value);
                        //すでに未収得フードが最大値設定値に達している場合処理しない
                        if (user.food >= maxFood)
                        {
                            // At or above the cap, nothing is saved. The modal's commit button is
                            // rewired to only close and refresh, and the reward stays listed.
                            canvasModal.SetActive(true);
                            textReward.text = "OK";
                            textModalTitle.text = "フード所持限界です";
                            textModalInfo.text = "フードは受け取れません";
                            GameUtils.ChangeSprite(buttonModalCommit.gameObject, "Sprites/btn_d_2", "btn_d_2");
                            GameUtils.ChangeSprite(buttonIcon, "Sprites/ok", "ok");
                            buttonModalCommit.onClick.RemoveAllListeners();
                            buttonModalCommit.onClick.AddListener(() =>
                            {
                                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_decision");
                                canvasModal.SetActive(false);
                                LoadUserReward();
                            });
                            buttonModalClose.gameObject.SetActive(false);
                        }
                        //所持フードに獲得後チャージするフード数を足した値が所持上限量を超えるか判定
                        else if (user.food + tmpReward.itemNum > maxFood)
                        {
                            // Partial fit: asks for confirmation first. With food 90, cap 100 and
                            // a reward of 20, it shows "90 / 100" and 20.
                            canvasResources.SetActive(true);
                            titleText.text = "フード所持上限を超えます";
                            infoText.text = "受け取りますか？";
                            hasText.text = user.food + " / " + maxFood;
                            getText.text = tmpReward.itemNum.ToString();
                            GameUtils.ChangeSprite(resourecesIcon, "Sprites/food", "food");

                            resourcesCommit.onClick.RemoveAllListeners();
                            // On confirm, food is set to the cap and the whole reward is marked
                            // removed. In the example, food becomes 100 and the extra 10 is not
                            // kept.
                            resourcesCommit.onClick.AddListener(() =>
                            {
                                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_decision");
                                /* チャージ上限分だけユーザーに加算 */
                                user.food = maxFood;
                                canvasResources.SetActive(false);

                                tmpReward.removed = 1;
                                SaveUserReward(tmpReward);
                                SaveUser(user);

                                Object.Destroy(foodRewardButton.gameObject);
                                SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(this.GetType().FullName, "Reward", "food", 1);
                                LoadUserReward();
                            });
                        }
                        else
                        {
                            // Fits entirely: the full amount is added with no dialog.
                            user.food = user.food + tmpReward.itemNum;
                            tmpReward.removed = 1;
                            SaveUserReward(tmpReward);
                            SaveUser(user);

                            Object.Destroy(foodRewardButton.gameObject);
                            SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(this.GetType().FullName, "Reward", "food", 1);
                            LoadUserReward();
                        }
                    });
                    break;
                //ゴールドの場合ユーザ情報を更新と上限値チェック
                case (int)Const.ITEM_ID.GOLD:
                    // Gold row; its three branches mirror the food row, using GetMaxGold and
                    // user.gold.
                    ButtonReward goldRewardButton =
                        scrollContents.AddChild(buttonReward)
                            .GetComponent<ButtonReward>();

                    goldRewardButton.paramTitle.text = userReward.rewardName;
                    GameUtils.ChangeSprite(goldRewardButton.paramIcon.gameObject, "Sprites/gold", "gold");
                    goldRewardButton.paramRewardNum.text = userReward.itemNum.ToString();
                    // Each gold row built also sets the shared modal's label, commit sprite and
                    // icon to gold. After the loop they reflect the last gold row, until a limit
                    // or result message sets them to OK.
                    textReward.text = goldRewardButton.paramRewardNum.text;

                    GameUtils.ChangeSprite(buttonModalCommit.gameObject, "Sprites/btn_a_3", "btn_a_3");
                    GameUtils.ChangeSprite(buttonIcon, "Sprites/gold", "gold");

                    goldRewardButton.button.onClick.AddListener(() =>
                    {
                        User user = SingletonMonoBehaviourFast<UserManager>.Instance.FindUser();
                        // As with food, the cap comes from the party level at click time.
                        int maxGold = SingletonMonoBehaviourFast<UserManager>.Instance.GetMaxGold(user.partyLevel.Value);
                        //すでに未収得ゴールドが最大値設定値に達している場合処理しない
                        if (user.gold >= maxGold)
                        {
                            // At or above the gold cap: only a notice, and the reward is left
                            // unclaimed.
                            canvasModal.SetActive(true);
                            textReward.text = "OK";
                            textModalTitle.text = "ゴールド所持限界です";
                            textModalInfo.text = "ゴールドは受け取れません";
                            GameUtils.ChangeSprite(buttonModalCommit.gameObject, "Sprites/btn_d_2", "btn_d_2");
                            GameUtils.ChangeSprite(buttonIcon, "Sprites/ok", "ok");
                            buttonModalCommit.onClick.RemoveAllListeners();
                            buttonModalCommit.onClick.AddListener(() =>
                            {
                                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_decision");
                                canvasModal.SetActive(false);
                                LoadUserReward();
                            });
                            buttonModalClose.gameObject.SetActive(false);
                        }
                        //所持ゴールドに獲得後チャージするゴールド数を足した値が所持上限量を超えるか判定
                        else if (user.gold + tmpReward.itemNum > maxGold)
                        {
                            // Partial fit: with gold 950, cap 1000 and a reward of 100, it shows
                            // "950 / 1000" and 100 and waits for confirmation.
                            canvasResources.SetActive(true);
                            titleText.text = "ゴールド所持上限を超えます";
                            infoText.text = "受け取りますか？";
                            hasText.text = user.gold + " / " + maxGold;
                            getText.text = tmpReward.itemNum.ToString();
                            GameUtils.ChangeSprite(resourecesIcon, "Sprites/gold", "gold");

                            resourcesCommit.onClick.RemoveAllListeners();
                            // Confirming raises gold to the cap and removes the whole reward, so
                            // in the example 50 of the 100 is received.
                            resourcesCommit.onClick.AddListener(() =>
                            {
                                /* チャージ上限分だけユーザに加算 */
                                user.gold = maxGold;
                                canvasResources.SetActive(false);
                                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_decision");

                                tmpReward.removed = 1;
                                SaveUserReward(tmpReward);
                                SaveUser(user);

                                Object.Destroy(goldRewardButton.gameObject);
                                SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(this.GetType().FullName, "Reward", "gold", 1);
                                LoadUserReward();
                            });
                        }
                        else
                        {
                            // Fits entirely: the full amount is added with no dialog.
                            user.gold = user.gold + tmpReward.itemNum;

                            tmpReward.removed = 1;
                            SaveUserReward(tmpReward);
                            SaveUser(user);

                            Object.Destroy(goldRewardButton.gameObject);
                            SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(this.GetType().FullName, "Reward", "gold", 1);
                            LoadUserReward();
                        }
                    });
                    break;
                // Rewards with other item ids get no row on screen.
                default:
                    break;
            }
        }
        // Input returns only after all rows and listeners are in place.
        GameUtils.SetActivationOfEventSystem(true);
    }

}
