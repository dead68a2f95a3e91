/*
 * Keeps the player's local records (profile, key, quests, rewards, notices, units, purchases) in
 * the SQLite user database and sends pending ones to a REST server. Each synced record type
 * carries a sync flag: local writes set it to 0, and the Push coroutines POST pending rows using a
 * token from Login, then set the flag to 1 once the server answers 200. FindUser caches the
 * profile row in memory, so writes to it should go through UpdateUser or CreateUser, which refresh
 * that cache. ExchangeUserData runs the other way and overwrites local tables with server data.
 * The remaining methods derive game values such as gold and food caps, level-up costs, class ranks
 * and battle rewards.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A single shared instance; its own methods often reach it through UserManager.Instance, and all
/// network work runs as coroutines started with StartCoroutine.
/// </summary>
public class UserManager : SingletonMonoBehaviourFast<UserManager>
{
    /// <summary>
    /// Each dao wraps one table of the user database, and every call passes
    /// DBManager.Instance.UserDb explicitly.
    /// </summary>
    private GenericDao<Entity.User> userDao = new GenericDao<Entity.User>();
    private GenericDao<Entity.UserKey> userKeyDao = new GenericDao<Entity.UserKey>();
    /// <summary>
    /// These daos are public, so code outside this class can read or write the tables without going
    /// through the sync helpers below.
    /// </summary>
    public GenericDao<Entity.UserQuest> userQuestDao = new GenericDao<Entity.UserQuest>();
    public GenericDao<Entity.UserReward> userRewardDao = new GenericDao<Entity.UserReward>();
    public GenericDao<Entity.UserNotice> userNoticeDao = new GenericDao<Entity.UserNotice>();
    /// <summary>
    /// The unit table is only cleared and refilled here in ExchangeUserData; pushing pending units
    /// goes through UnitManager.
    /// </summary>
    public GenericDao<Entity.UserUnit> userUnitDao      = new GenericDao<Entity.UserUnit>();
    public GenericDao<Entity.UserPurchase> userPurchaseDao = new GenericDao<Entity.UserPurchase>();
    /// <summary>
    /// Set by CreateUser and cleared by InitUserData, so the first-run setup (starter reward, fresh
    /// purchase table) runs once per newly created profile.
    /// </summary>
    private bool isCreatedUser = false;


    /// <summary>
    /// Replaces local data with a server snapshot, section by section; a null section leaves that
    /// table as it is.
    /// </summary>
    public void ExchangeUserData(Entity.UserAll userAll)
    {
        if(userAll.user != null)
        {
            // Delete runs before the new row is written, so the server copy takes the place of the
            // local one; sync is set to 1 so the received data is not pushed back.
            this.userDao.Delete(DBManager.Instance.UserDb);
            userAll.user.sync = 1;
            // Goes through UpdateUser rather than the dao, so gold and food are clamped to the
            // level caps and the cached profile is replaced by the received one.
            UserManager.Instance.UpdateUser(userAll.user);
        }

        if (userAll.userKey != null)
        {
            this.userKeyDao.Delete(DBManager.Instance.UserDb);
            userAll.userKey.sync = 1;
            this.userKeyDao.Put(DBManager.Instance.UserDb, userAll.userKey);
        }

        // A null list leaves the local table untouched, while an empty list clears it and writes
        // nothing.
        if (userAll.userUnits != null)
        {
            this.userUnitDao.Delete(DBManager.Instance.UserDb);
            foreach (var userUnit in userAll.userUnits)
            {
                userUnit.sync = 1;
                this.userUnitDao.Put(DBManager.Instance.UserDb, userUnit);
            }
        }
        if (userAll.userQuests != null)
        {
            this.userQuestDao.Delete(DBManager.Instance.UserDb);
            foreach (var userQuet in userAll.userQuests)
            {
                userQuet.sync = 1;
                this.userQuestDao.Put(DBManager.Instance.UserDb, userQuet);
            }
        }
        if (userAll.userRewards != null)
        {
            this.userRewardDao.Delete(DBManager.Instance.UserDb);
            foreach (var userReward in userAll.userRewards)
            {
                userReward.sync = 1;
                this.userRewardDao.Put(DBManager.Instance.UserDb, userReward);
            }
        }
        // The stored token is discarded and a fresh Login is started; it is not awaited, so this
        // method returns before the new token exists.
        GameDataManager.Delete();
        StartCoroutine(Login());
    }

    public void Vacuum()
    {
        // SQLite's VACUUM rebuilds the user database file; the query is stepped once and then
        // released.
        SQLiteQuery query = new SQLiteQuery(DBManager.Instance.UserDb, "VACUUM");
        query.Step();
        query.Release();
    } 

    /// <summary>
    /// Returns the single UserKey row, creating and storing one on the first call; CreateUser
    /// copies its userId, so the profile and the key share the same id.
    /// </summary>
    public Entity.UserKey FindUserKey()
    {
        Entity.UserKey userKey = this.userKeyDao.GetOne(DBManager.Instance.UserDb, "SELECT * FROM UserKey LIMIT 1");
        if (userKey == null)
        {
            // guidをユニークIDとしてDBに保存
            userKey = new Entity.UserKey();
            userKey.userId = System.Guid.NewGuid().ToString();
            // An 8-character random key paired with the GUID; Login sends the whole key record to
            // the server.
            userKey.key = GameUtils.RandomString(8);
            userKey.creationTime = GameUtils.Now();
            this.userKeyDao.Put(DBManager.Instance.UserDb, userKey);
        }
        return userKey;
    }

    /// <summary>
    /// Drops and recreates the UserPurchase table, discarding every stored purchase; InitUserData
    /// calls it for a newly created profile.
    /// </summary>
    public void DropAndCreateUserPurchase()
    {
        this.userPurchaseDao.Drop(DBManager.Instance.UserDb);
        // sync defaults to 0 in the schema, so a row inserted without it counts as pending.
        this.userPurchaseDao.Create(DBManager.Instance.UserDb, "CREATE TABLE IF NOT EXISTS UserPurchase (userId text NOT NULL, creationTime integer NOT NULL, itemId text NOT NULL, sync integer NOT NULL DEFAULT 0, price integer NOT NULL, receipt text, orderId text, purchaseToken text, token text)");

    }

    public void SaveUserPurchase(Entity.UserPurchase userPurchase)
    {
        this.userPurchaseDao.Put(DBManager.Instance.UserDb, userPurchase);
    }

    /// <summary>
    /// Rows with the given sync value; passing 0 gives the purchases the server has not yet
    /// confirmed.
    /// </summary>
    public List<Entity.UserPurchase> FindUserPurchasesBySync(int sync)
    {
        return this.userPurchaseDao.Get(DBManager.Instance.UserDb, "SELECT * FROM UserPurchase WHERE sync = " + sync);
    }
    /// <summary>
    /// Pushes all pending purchases; PushUserPurchases ends at once on an empty list, so nothing is
    /// sent when none are pending.
    /// </summary>
    public void SyncUserPurchases()
    {
        List<Entity.UserPurchase> userPurchases = FindUserPurchasesBySync(0);
        StartCoroutine(PushUserPurchases(userPurchases));
    }

    /// <summary>
    /// Stores the given purchases as pending first, so they stay in the table if the POST fails,
    /// then pushes exactly this list rather than every pending row.
    /// </summary>
    public void SyncSaveUserPurchases(List<Entity.UserPurchase> userPurchases)
    {
        foreach (var userPurchase in userPurchases)
        {
            userPurchase.sync = 0;
            this.SaveUserPurchase(userPurchase);
        }
        StartCoroutine(PushUserPurchases(userPurchases));
    }

    public void SaveUserReward(Entity.UserReward userReward)
    {
        this.userRewardDao.Put(DBManager.Instance.UserDb, userReward);
    }

    /// <summary>
    /// Every reward row, removed or not, synced or not.
    /// </summary>
    public List<Entity.UserReward> FindUserRewards()
    {
        return this.userRewardDao.Get(DBManager.Instance.UserDb);
    }

    public List<Entity.UserReward> FindUserRewardsByRemoved(int removed)
    {
        return this.userRewardDao.Get(DBManager.Instance.UserDb, "SELECT * FROM UserReward WHERE removed = " + removed);
    }

    public List<Entity.UserReward> FindUserRewardsBySync(int sync)
    {
        return this.userRewardDao.Get(DBManager.Instance.UserDb, "SELECT * FROM UserReward WHERE sync = " + sync);
    }

    /// <summary>
    /// データベースからユーザー報酬の数を取り出します
    /// </summary>
    /// <returns></returns>
    public int CountUserReward()
    {
        // The template sets only removed = 0, and the equality condition built from it selects the
        // rewards still marked as not removed.
        Entity.UserReward userReward = new Entity.UserReward();
        userReward.removed = 0;
        return userRewardDao.Count(DBManager.Instance.UserDb, new QueryCondition<Entity.UserReward>().WithEqualConditions(new List<Entity.UserReward>() { userReward }));
    }

    /// <summary>
    /// データベースからユーザーのお知らせの一覧を取り出します
    /// </summary>
    public List<Entity.UserNotice> FindUserNoticeOrderByDistTimeDescWithLimit(int limit)
    {
        // Newest notices first by distTime, capped at limit rows.
        return this.userNoticeDao.Get(DBManager.Instance.UserDb, "SELECT * FROM UserNotice ORDER BY distTime DESC" +
            " LIMIT " + limit);
    }

    /// <summary>
    /// データベースからユーザーのお知らせの数を取り出します
    /// </summary>
    public int CountUserNotice()
    {
        // Same template approach as CountUserReward: only notices with removed = 0 are counted.
        Entity.UserNotice userNotice = new Entity.UserNotice();
        userNotice.removed = 0;
        return userNoticeDao.Count(DBManager.Instance.UserDb, new QueryCondition<Entity.UserNotice>().WithEqualConditions(new List<Entity.UserNotice>() { userNotice }));
    }

    /// <summary>
    /// In-memory copy of the profile row. FindUser returns it once set, so a write that bypasses
    /// UpdateUser and CreateUser leaves this copy out of step with the table.
    /// </summary>
    private Entity.User user;

    /// <summary>
    /// データベースからユーザーを取り出します
    /// </summary>
    public Entity.User FindUser()
    {
        // After the first load the cached object is returned as is; the SYNCVER check below runs
        // only on that first load.
        if (this.user != null)
        {
            return this.user;
        }
        Entity.User user = this.userDao.GetOne(DBManager.Instance.UserDb, "SELECT * FROM User LIMIT 1");
        if (user == null)
        {
            // No profile row yet, so CreateUser stores a new one and sets the cache.
            return CreateUser();
        }
        else if (AppDataManager.Instance.appDataInfo != null && PlayerPrefs.GetInt("SYNCVER", 0) < AppDataManager.Instance.appDataInfo.syncver)
        {
            // Reached when the stored SYNCVER preference (0 if absent) is below the server's
            // syncver: the profile is marked unsent and rewritten so the next sync sends it again.
            // Example: preference 2 and syncver 3 give sync 0.
            user.sync = 0;
            this.userDao.Put(DBManager.Instance.UserDb, user);
        }

        this.user = user;

        return this.user;
    }

    /// <summary>
    /// 新規ユーザーを作成します
    /// </summary>
    public Entity.User CreateUser()
    {
        // InitUserData reads this flag to run first-run setup once.
        this.isCreatedUser = true;
        Entity.User user = new Entity.User();
        user.InitUserData();
        // Reuses or creates the UserKey, so the new profile's userId matches the key sent at
        // login.
        Entity.UserKey userKey = FindUserKey();
        user.userId = userKey.userId;


        this.userDao.Put(DBManager.Instance.UserDb, user);
        this.user = user;

        return user;
    }

    /// <summary>
    /// サーバーに認証をしに行きます.
    /// </summary>
    /// <returns></returns>
    public IEnumerator Login()
    {
        Entity.UserKey userKey = FindUserKey();

        string url = GameUtils.GetRestURL() + "login";
        RequestItem<Entity.UserKey> requestItem = new RequestItem<Entity.UserKey>();
        requestItem.item = userKey;
        var json = JsonMapper.ToJson(requestItem);
        // AppDataManager.Post runs as a nested coroutine, and its final yielded value is read back
        // as the HTTP.Request.
        var coroutine = AppDataManager.Instance.Post(url, json);
        yield return StartCoroutine(coroutine);
        HTTP.Request httpRequest = null;
        try
        {
            // If that last value is null or not an HTTP.Request, the cast or the status read
            // throws into the catch and no token is saved.
            httpRequest = (HTTP.Request)(coroutine.Current);

            if (httpRequest.response.status == 200)
            {
                string responseJson = httpRequest.response.Text;
                ResponseItem<string> responseItem = null;
                // A body of exactly "{}" counts as no result, so no token is saved and nothing is
                // logged.
                if (!responseJson.Equals("{}"))
                {
                    responseItem = JsonMapper.ToObject<ResponseItem<string>>(responseJson);
                    if (responseItem.item != null)
                    {
                        // The token is the only field set on a new GameData before it is saved.
                        GameData data = new GameData();
                        data.token = responseItem.item;
                        GameDataManager.Save(data);
                        // Only sync is set on the input; the existing key serves as the equality
                        // condition that picks the row to update.
                        Entity.UserKey inputData = new Entity.UserKey();
                        inputData.sync = 1;
                        this.UpdateUserKey(inputData, userKey);
                    }

                    Debug.Log("returned data:" + responseJson);
                    Debug.Log("post Success!!");
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }


        yield return httpRequest;
    }

    /// <summary>
    /// ユーザー初期データを作成します
    /// </summary>
    public void InitUserData()
    {
        Entity.User user = FindUser();
        if (user == null || this.isCreatedUser)
        {
            this.isCreatedUser = false;
            CreateUserReward();
            DropAndCreateUserPurchase();
        }
    }

    /// <summary>
    /// ユーザーデータをサーバーへ同期します
    /// </summary>
    public void SyncUser()
    {
        Entity.User user = FindUser();
        if (user.sync == 0)
        {
            StartCoroutine(PushUser(user));
        }
    }


    /// <summary>
    /// Updates the profile rows matching condition with the fields of inputData; unlike
    /// UpdateUser(User) it neither clamps values nor touches the cached profile.
    /// </summary>
    public void UpdateUser(Entity.User inputData, Entity.User condition)
    {
        this.userDao.Update(DBManager.Instance.UserDb, inputData, new QueryCondition<Entity.User>().WithEqualConditions(new List<Entity.User>() { condition }));
    }
    public void UpdateUserKey(Entity.UserKey inputData, Entity.UserKey condition)
    {
        this.userKeyDao.Update(DBManager.Instance.UserDb, inputData, new QueryCondition<Entity.UserKey>().WithEqualConditions(new List<Entity.UserKey>() { condition }));
    }

    /// <summary>
    /// Logs in first so the token is current, then sends a GET with token and userId as query
    /// parameters. The response is not parsed here; it is yielded last for the caller to read from
    /// Current.
    /// </summary>
    public IEnumerator CreateExId()
    {
        yield return StartCoroutine(Login());
        Entity.User user = FindUser();
        string url = GameUtils.GetRestURL() + "user/create/ex?t=" + GameDataManager.GetToken() + "&u=" + user.userId;

        var coroutine = AppDataManager.Instance.Get(url);
        yield return StartCoroutine(coroutine);
        HTTP.Request req = null;
        try
        {
            req = (HTTP.Request)(coroutine.Current);
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        yield return req;
    }

    public IEnumerator LoadUserDataFromExUserIdAndExId(string exUserId, string exId)
    {
        // Both ids are required; if either is null or empty the coroutine ends without logging in
        // or sending anything.
        if (string.IsNullOrEmpty(exUserId) || string.IsNullOrEmpty(exId))
        {
            yield break;
        }
        yield return StartCoroutine(Login());
        Entity.User user = FindUser();
        // Both ids go into the URL path, followed by the token and userId as query parameters.
        string url = GameUtils.GetRestURL() + "user/ex/" + exUserId + "/" + exId + "?t=" + GameDataManager.GetToken() + "&u=" + user.userId;

        var coroutine = AppDataManager.Instance.Get(url);
        yield return StartCoroutine(coroutine);
        HTTP.Request req = null;
        try
        {
            req = (HTTP.Request)(coroutine.Current);
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        yield return req;
    }

    /// <summary>
    /// ユーザーデータをサーバーへアップロードします
    /// </summary>
    public IEnumerator PushUser(Entity.User user)
    {
        if (user == null
            || user.sync == 1)
        {
            yield break;
        }
        if (GameDataManager.GetToken() == null)
        {
            // Login is awaited here, so the token read for the URL is the new one.
            yield return StartCoroutine(Login());
        }
        string url = GameUtils.GetRestURL() + "user/save?t=" + GameDataManager.GetToken() + "&u=" + user.userId;

        RequestItem<Entity.User> requestItem = new RequestItem<Entity.User>();
        requestItem.item = user;
        var json = JsonMapper.ToJson(requestItem);
        var coroutine = AppDataManager.Instance.Post(url, json);
        yield return StartCoroutine(coroutine);
        HTTP.Request req = null;
        try
        {
            req = (HTTP.Request)(coroutine.Current);

            // On a 200 reply the stored profile rows matching this user get sync 1 and a new
            // updateTime.
            if (req != null && req.response.status == 200)
            {
                Entity.User inputData = new Entity.User();
                inputData.sync = 1;
                inputData.updateTime = GameUtils.Now();
                // A new object carries only the changed fields and the pushed user is the
                // condition, so only the stored row changes and the user object passed in is not
                // modified.
                UserManager.Instance.UpdateUser(inputData, user);
                if (req.response.Text != null)
                {
                    Debug.Log("returned data:" + req.response.Text);
                }
                Debug.Log("post Success!!");
            }


        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        // The request, or null after a failed cast, is yielded last; PushUserAll reads it from
        // Current to count a success.
        yield return req;
    }

    /// <summary>
    /// Adds to purchasedRuby, then saves and pushes through SyncSaveUser(User). Example: 50 stored
    /// plus 100 gives 150.
    /// </summary>
    public void AddPurchasedRuby(int amount)
    {
        Entity.User user = FindUser();
        user.purchasedRuby = user.purchasedRuby + amount;
        UserManager.Instance.SyncSaveUser(user);
    }

    /// <summary>
    /// DBに保存しているユーザーデータと差し出されたデータを同期します
    /// </summary>
    public void UpdateUser(Entity.User user)
    {
        // Example: partyLevel 10 caps gold at 6000 (1500 + 9 * 500), so 7000 becomes 6000 and -20
        // becomes 0.
        user.gold = Math.Min(Math.Max(0, user.gold.Value), GetMaxGold((int)user.partyLevel));
        // The food cap for partyLevel 10 is 1000 + 9 * 300 = 3700.
        user.food = Math.Min(Math.Max(0, user.food.Value), GetMaxFood((int)user.partyLevel));
        this.userDao.Put(DBManager.Instance.UserDb, user);
        this.user = user;
    }

    /// <summary>
    /// DBに保存しているユーザーデータに差し出されたデータを加算して同期します
    /// </summary>
    public void SyncSaveUser(int gold, int food, int medal, int smedal, int ruby)
    {
        UpdateUser(gold, food, medal, smedal, ruby);
        SyncSaveUser();
    }

    /// <summary>
    /// Adds each delta to the cached profile (negative values subtract), marks it unsent and saves
    /// through UpdateUser. Only gold and food are clamped there, so medal, smedal and ruby can go
    /// below zero.
    /// </summary>
    public void UpdateUser(int gold, int food, int medal, int smedal, int ruby)
    {
        Entity.User user = FindUser();
        user.gold = user.gold + gold;
        user.food = user.food + food;
        user.medal = user.medal + medal;
        user.smedal = user.smedal + smedal;
        user.ruby = user.ruby + ruby;
        user.sync = 0;
        UpdateUser(user);
    }

    /// <summary>
    /// バーサーク力取得
    /// </summary>
    /// <returns></returns>
    public int GetBerserkPoint()
    {
        Entity.User user = FindUser();
        return (int)user.partyOffensePoint + (int)user.partyDefensePoint;
    }

    /// <summary>
    /// ユーザーデータをサーバーへ同期します
    /// </summary>
    public void SyncSaveUser(Entity.User user)
    {
        user.sync = 0;
        UpdateUser(user);
        StartCoroutine(PushUser(user));
    }

    /// <summary>
    /// ユーザーデータをサーバーへ同期します
    /// </summary>
    public void SyncSaveUser()
    {
        Entity.User user = FindUser();
        if (user.sync == 0)
        {
            StartCoroutine(PushUser(user));
        }
    }
    /// <summary>
    /// バーサーク力からクラスとランクを取得します
    /// </summary>
    /// <returns></returns>
    public Dictionary<int, int> GetClassAndRank()
    {
        Entity.User user = FindUser();
        int berserkPoint = GetBerserkPoint();
        if (berserkPoint < 5)
        {
            return new Dictionary<int, int>() { { 1, 1 } };
        }
        else if (berserkPoint < 25)
        {
            return new Dictionary<int, int>() { { 1, 2 } };
        }
        else if (berserkPoint < 50)
        {
            return new Dictionary<int, int>() { { 1, 3 } };
        }
        else if (berserkPoint < 100)
        {
            return new Dictionary<int, int>() { { 2, 1 } };
        }
        else if (berserkPoint < 150)
        {
            return new Dictionary<int, int>() { { 2, 2 } };
        }
        else if (berserkPoint < 200)
        {
            return new Dictionary<int, int>() { { 2, 3 } };
        }
        else if (berserkPoint < 300)
        {
            return new Dictionary<int, int>() { { 3, 1 } };
        }
        else if (berserkPoint < 400)
        {
            return new Dictionary<int, int>() { { 3, 2 } };
        }
        else if (berserkPoint < 500)
        {
            return new Dictionary<int, int>() { { 3, 3 } };
        }
        else if (berserkPoint < 600)
        {
            return new Dictionary<int, int>() { { 4, 1 } };
        }
        else if (berserkPoint < 750)
        {
            return new Dictionary<int, int>() { { 4, 2 } };
        }
        else if (berserkPoint < 900)
        {
            return new Dictionary<int, int>() { { 4, 3 } };
        }
        else if (berserkPoint < 1050)
        {
            return new Dictionary<int, int>() { { 5, 1 } };
        }
        else if (berserkPoint < 1250)
        {
            return new Dictionary<int, int>() { { 5, 2 } };
        }
        else if (berserkPoint < 1450)
        {
            return new Dictionary<int, int>() { { 5, 3 } };
        }
        else if (berserkPoint < 1650)
        {
            return new Dictionary<int, int>() { { 6, 1 } };
        }
        else if (berserkPoint < 1900)
        {
            return new Dictionary<int, int>() { { 6, 2 } };
        }
        else
        {
            return new Dictionary<int, int>() { { 6, 3 } };
        }
    }

    /// <summary>
    /// Builds the plaque name from the first entry, so {2, 2} gives plaque_2_2. The loop stops
    /// after one entry, and an empty dictionary would give an empty string.
    /// </summary>
    public string GetPlaqueFileName()
    {
        Dictionary<int, int> classAndRank = this.GetClassAndRank();
        var classAndRankJoinedStr = string.Empty;
        foreach (var kvp in classAndRank)
        {
            classAndRankJoinedStr = "plaque_" + kvp.Key + "_" + kvp.Value;
            break;
        }
        return classAndRankJoinedStr;
    }

    /// <summary>
    /// Turns the class key of the first entry into its display name; a key outside 1 to 6, or an
    /// empty dictionary, gives an empty string.
    /// </summary>
    public string GetClassName(Dictionary<int, int> classRank)
    {
        string className = string.Empty;
        foreach (var kvp in classRank)
        {
            switch (kvp.Key)
            {
                case 1:
                    className = "ルーキー";
                    break;
                case 2:
                    className = "ブロンズ";
                    break;
                case 3:
                    className = "シルバー";
                    break;
                case 4:
                    className = "ゴールド";
                    break;
                case 5:
                    className = "プラチナ";
                    break;
                case 6:
                    className = "ダイヤモンド";
                    break;
            }
            break;
        }
        return className;
    }

    /// <summary>
    /// クラスとランクを日本語化して返します. 例：ブロンズ1
    /// </summary>
    /// <returns></returns>
    public string GetClassAndRankName()
    {
        Dictionary<int, int> classAndRank = GetClassAndRank();
        return GetClassName(classAndRank) + GetRank(classAndRank).ToString();
    }

    /// <summary>
    /// Rank taken from the first entry's value, or 0 if the dictionary is empty.
    /// </summary>
    public int GetRank(Dictionary<int, int> classRank)
    {
        int rank = 0;
        foreach (var kvp in classRank)
        {
            rank = kvp.Value;
            break;
        }
        return rank;
    }


    /// <summary>
    /// Tuning values for the food, gold and party experience formulas below. changeCalcNum is the
    /// level where GetMaxGold switches from a flat step to a growing one.
    /// </summary>
    int baseFood = 1000;
    int additionalFood = 300;
    int baseGold = 300;
    public int additionalGold = 100;
    int low_additionalGold = 500;
    int changeCalcNum = 30;
    public int additionalPartyExp = 100;
    public int basePartyExp = 300;

    /// <summary>
    /// The chosen rate applies to the whole count rather than band by band. Example: level 120
    /// gives count 119, band 2, 119 * 0.15 = 17.85; level 51 gives 50 * 0.2 = 10; level 1 gives 0.
    /// </summary>
    public float CalcPartyLevelOffset(int level)
    {
        int count = level - 1;
        //0～49、50～99、100～149、150～199で0.25、0.2、0.15、0.1ずつ上げる
        if (count / 50 >= 3)
        {
            return count * 0.1f;
        }
        else if (count / 50 >= 2)
        {
            return count * 0.15f;
        }
        else if (count / 50 >= 1)
        {
            return count * 0.2f;
        }
        return count * 0.25f;
    }

    /// <summary>
    /// Bonus added to smedal each time LevelUpParty succeeds.
    /// </summary>
    private static int REWARD_LEVEL_UP_PARTY = 200;
    /// <summary>
    /// Linear cap of 1000 at level 1 plus 300 per level; level 5 gives 2200.
    /// </summary>
    public int GetMaxFood(int level)
    {
        return this.baseFood + (level - 1) * this.additionalFood;
    }
    /// <summary>
    /// Below level 30 the cap grows by 500 per level from 1500, so level 10 gives 6000. From level
    /// 30 it starts at 16000 (1500 + 29 * 500), and each i from 30 up to level - 1 adds 300 + (i /
    /// 10) * 100, so level 32 gives 16000 + 600 + 600 = 17200.
    /// </summary>
    public int GetMaxGold(int level)
    {
        int val = 1500;
        if (level < changeCalcNum)
        {
            return val + (level - 1) * low_additionalGold;
        }
        int sum = val + (changeCalcNum - 1) * low_additionalGold;
        for (int i = changeCalcNum; i < level; i++)
        {
            int count = i / 10;
            int add = baseGold + count * additionalGold;
            sum += add;
        }
        return sum;
    }
    /// <summary>
    /// パーティの最大レベルを取得します.
    /// 計算式: partyexp / 10 + 2 # 小数点以下は切り捨てで計算する
    /// </summary>
    /// <returns></returns>
    public int GetMaxPartyLevel(int partyExp)
    {
        return partyExp / 10 + 2;
    }

    /// <summary>
    /// 次のレベルまでに必要なパーティの経験値を返します.
    /// 計算式: 300 + 各レベルでの必要経験値 (300 + [lvl/10]*100) の合計
    /// </summary>
    /// <returns></returns>
    public int GetRequiredPartyExpToTheNextLevel(int level)
    {
        int baseNum = 300;
        for (int i = 1; i < level; i++)
        {
            int count = i / 10;
            int add = basePartyExp + count * additionalPartyExp;
            baseNum += add;
        }
        return baseNum;
    }

    /// <summary>
    /// Uses the same formula as GetMaxPartyLevel(int), applied to the summed levels of the party
    /// units from UnitManager. A sum of 45 gives a cap of 6, so level 6 or more counts as maxed.
    /// </summary>
    public bool IsMaxLevel(int level)
    {
        int maxLevel = UnitManager.Instance.SumPartyUnitsLevel() / 10 + 2;
        return level >= maxLevel;
    }

    public int GetMaxPartyLevel()
    {
        int maxLevel = UnitManager.Instance.SumPartyUnitsLevel() / 10 + 2;
        return maxLevel;
    }

    /// <summary>
    /// Progress toward the next cap step as a fraction; a summed level of 45 gives 0.5.
    /// </summary>
    public float GetPartyLevelSize()
    {
        return UnitManager.Instance.SumPartyUnitsLevel() % 10f / 10f;
    }



    /// <summary>
    /// パーティのレベルを上げます. 
    /// </summary>
    public bool LevelUpParty(ref Entity.User user)
    {
        if (IsMaxLevel((int)user.partyLevel))
        {
            return false;
        }
        int requiredGold = UserManager.Instance.GetRequiredPartyExpToTheNextLevel((int)user.partyLevel);
        if (user.gold != null && user.gold < requiredGold)
        {
            // Shortfall path: GameUtils.ExchangeGoldToRuby turns the missing gold into a ruby
            // price, checked against the user's total rubies.
            int? amount = requiredGold - user.gold;
            int exchangeAmount = GameUtils.ExchangeGoldToRuby((int)amount);
            if (user.GetTotalRuby() < exchangeAmount)
            {
                return false;
            }
            // Gold becomes what the bought rubies convert back to, minus the shortfall, leaving
            // whatever the purchase exceeds the cost by.
            user.gold = GameUtils.ExchangeRubyToGold(exchangeAmount) - (int)amount;
            // Free rubies are spent first and purchasedRuby covers the rest: with ruby 3 and a
            // price of 5, ruby becomes 0 and purchasedRuby drops by 2.
            if (user.ruby != null && user.ruby < exchangeAmount)
            {
                exchangeAmount = exchangeAmount - (int)user.ruby;
                user.ruby = 0;
                user.purchasedRuby = user.purchasedRuby - exchangeAmount;
            }
            else
            {
                user.ruby = user.ruby - exchangeAmount;
            }
            // Keeps ruby from ending below zero after the subtraction.
            if (user.ruby != null && user.ruby < 0)
            {
                user.ruby = 0;
            }
        }
        else
        {
            user.gold = user.gold - requiredGold;
        }
        if (user.partyLevel != null)
        {
            user.partyLevel = user.partyLevel + 1;
        }
        user.smedal = user.smedal + REWARD_LEVEL_UP_PARTY;
        SyncSaveUser(user);
        return true;
    }

    /// <summary>
    /// ユーザーの食料ポイントを消費させます.
    /// </summary>
    /// <param name="requireFood"></param>
    public void SubtractUserFood(int requireFood)
    {
        Entity.User user = FindUser();
        // Food never goes below 0, so 50 minus 80 stores 0; the result is then saved and pushed.
        user.food = Math.Max(0, (int)user.food - requireFood);
        SyncSaveUser(user);
    }

	/// <summary>
	/// クエストクリアした時の報酬を返します. 
	/// 初回クリア時はクリア報酬、コンボ回数に応じてゴールドとメダルの報酬を付与します
	/// </summary>
	/// <param name="level"></param>
	/// <param name="unitId"></param>
	public List<Entity.UserReward> GetBattleReward(int level, int unitId, int maxComboNumber = 0)
    {
        List<Entity.UserReward> userRewards = new List<Entity.UserReward>();

        long now = GameUtils.Now();
        // ステージの最初のクリアじゃないかの確認
        Entity.UserQuest paramUserQuest = new Entity.UserQuest();
        paramUserQuest.unitId = unitId;
        paramUserQuest.level = level;
        Entity.UserQuest userQuest = UserManager.Instance.FindUserQuest(paramUserQuest);
        Entity.Unit unit = UnitManager.Instance.FindUnit(unitId);
        Entity.User user = FindUser();
        if (userQuest == null)
        {
            // 最初のクリアなので、報酬を付与する
            Entity.UserReward userReward = new Entity.UserReward();
            userReward.userId = user.userId;
            userReward.rewardTypeId = 1;
            userReward.removed = 0;
            userReward.rewardName = "初回クエスト報酬 " + unit.unitTypeName + " Lv." + level;
            System.Guid guid = System.Guid.NewGuid();
            string guidStr = guid.ToString();
            userReward.rewardId = guidStr;
            userReward.distTime = now;
            userReward.updateTime = now;
            userReward.creationTime = now;
            userReward.sync = 0;
            // Levels divisible by 5 give 20 of item 1 and other levels give 40 of item 3; level 10
            // gives the first, level 7 the second.
            if (level % 5 != 0)
            {
                userReward.itemNum = 40;
                userReward.itemId = 3;
            }
            else
            {
                userReward.itemNum = 20;
                userReward.itemId = 1;
            }
            userRewards.Add(userReward);
        }
        int goldReward = GameUtils.GetComboRewardGold(maxComboNumber);
        int medalReward = GameUtils.GetComboRewardMedal(maxComboNumber);
        // Both combo records share this rewardId and differ by itemId (5 and 2), the pair
        // FindUserRewardByRewardIdAntItemId looks up. Each record is added only when GameUtils
        // gives a positive amount for the combo count.
        var rewardGuidStr = System.Guid.NewGuid().ToString();
        var rewardName = maxComboNumber + "コンボ達成報酬";
        if (goldReward > 0)
        {
            Entity.UserReward comboGoldReward = new Entity.UserReward();
            comboGoldReward.rewardId = rewardGuidStr;
            comboGoldReward.userId = user.userId;
            comboGoldReward.rewardTypeId = 2;
            comboGoldReward.removed = 0;
            comboGoldReward.rewardName = rewardName;
            comboGoldReward.distTime = now;
            comboGoldReward.updateTime = now;
            comboGoldReward.itemId = 5;
            comboGoldReward.itemNum = goldReward;
            userRewards.Add(comboGoldReward);
        }
        if (medalReward > 0)
        {
            Entity.UserReward comboMedalReward = new Entity.UserReward();
            comboMedalReward.rewardId = rewardGuidStr;
            comboMedalReward.userId = user.userId;
            comboMedalReward.rewardTypeId = 2;
            comboMedalReward.rewardName = rewardName;
            comboMedalReward.removed = 0;
            comboMedalReward.itemId = 2;
            comboMedalReward.distTime = now;
            comboMedalReward.updateTime = now;
            comboMedalReward.itemNum = medalReward;
            userRewards.Add(comboMedalReward);
        }
        return userRewards;
    }

    /// <summary>
    /// データベースからユーザークエスト情報を取り出します
    /// </summary>
    /// <returns></returns>
    public Entity.UserQuest FindUserQuest(int unitId)
    {
        Entity.UserQuest userQuest = new Entity.UserQuest();
        userQuest.unitId = unitId;
        return this.userQuestDao.GetOne(DBManager.Instance.UserDb, new QueryCondition<Entity.UserQuest>().WithEqualConditions(new List<Entity.UserQuest>() { userQuest }));
    }

    public Entity.UserQuest FindUserQuest(Entity.UserQuest userQuest)
    {
        return this.userQuestDao.GetOne(DBManager.Instance.UserDb, new QueryCondition<Entity.UserQuest>().WithEqualConditions(new List<Entity.UserQuest>() { userQuest }));
    }

    public List<Entity.UserQuest> FindUserQuests()
    {
        return this.userQuestDao.Get(DBManager.Instance.UserDb);
    }

    /// <summary>
    /// GROUP BY unitId yields one row per cleared unit.
    /// </summary>
    public List<Entity.UserQuest> FindUserQuestsGroupByUnitId()
    {
        return this.userQuestDao.Get(DBManager.Instance.UserDb, "SELECT * FROM UserQuest GROUP BY unitId");
    }

    /// <summary>
    /// Counts distinct units, among the normal-quest ids from UnitManager, that have any UserQuest
    /// row; ids [1, 2, 3] become IN (1,2,3).
    /// </summary>
    public int CountUserNormalQuestsGroupByUnitId()
    {
        List<int> unitIds = UnitManager.Instance.FindNormalQuestUnitIds();
        string unitIdsJoinedStr = string.Join(",", unitIds.ConvertAll(value => value.ToString()).ToArray());
        return this.userQuestDao.Count(DBManager.Instance.UserDb, "SELECT COUNT(unitId) AS count FROM (SELECT unitId FROM UserQuest WHERE unitId IN (" + unitIdsJoinedStr + ") GROUP BY unitId)");
    }
    public int CountUserQuests()
    {
        return this.userQuestDao.Count(DBManager.Instance.UserDb);
    }
    /// <summary>
    /// Counts every unit-and-level row for normal-quest units rather than distinct units, unlike
    /// the method above.
    /// </summary>
    public int CountUserNormalQuests()
    {
        List<int> unitIds = UnitManager.Instance.FindNormalQuestUnitIds();
        string unitIdsJoinedStr = string.Join(",", unitIds.ConvertAll(value => value.ToString()).ToArray());
        string cond = "SELECT COUNT(*) AS count FROM UserQuest WHERE unitId IN (" + unitIdsJoinedStr + ")";
        return this.userQuestDao.Count(DBManager.Instance.UserDb, cond);
    }

    /// <summary>
    /// データベースからユーザークエスト情報を取り出します
    /// </summary>
    /// <returns></returns>
    public Entity.UserQuest FindUserQuest(int unitId, int level)
    {
        Entity.UserQuest userQuest = new Entity.UserQuest();
        userQuest.unitId = unitId;
        userQuest.level = level;
        return this.userQuestDao.GetOne(DBManager.Instance.UserDb, new QueryCondition<Entity.UserQuest>().WithEqualConditions(new List<Entity.UserQuest>() { userQuest }));
    }

    /// <summary>
    /// データベースからユーザーのお知らせ情報を取り出します
    /// </summary>
    /// <returns></returns>
    public Entity.UserNotice FindUserNoticeByNoticeId(int noticeId)
    {
        Entity.UserNotice userNotice = new Entity.UserNotice();
        userNotice.noticeId = noticeId;
        return this.userNoticeDao.GetOne(DBManager.Instance.UserDb, new QueryCondition<Entity.UserNotice>().WithEqualConditions(new List<Entity.UserNotice>() { userNotice }));
    }

    /// <summary>
    /// データベースからユーザー報酬情報を取り出します
    /// </summary>
    /// <returns></returns>
    public Entity.UserReward FindUserRewardByRewardIdAntItemId(string rewardId, int itemId)
    {
        Entity.UserReward userReward = new Entity.UserReward();
        userReward.rewardId = rewardId;
        userReward.itemId = itemId;
        return this.userRewardDao.GetOne(DBManager.Instance.UserDb, new QueryCondition<Entity.UserReward>().WithEqualConditions(new List<Entity.UserReward>() { userReward }));
    }

    /// <summary>
    /// データベースから同期状態によってユーザークエスト情報を取り出します 
    /// </summary>
    public List<Entity.UserQuest> FindUserQuestsBySync(int sync)
    {
        return this.userQuestDao.Get(DBManager.Instance.UserDb, "SELECT * FROM UserQuest WHERE sync = " + sync);
    }

    /// <summary>
    /// ユーザー報酬データをサーバーへ同期します
    /// </summary>
    public void SyncUserRewards()
    {
        if (AppDataManager.Instance.appDataInfo != null && PlayerPrefs.GetInt("SYNCVER", 0) < AppDataManager.Instance.appDataInfo.syncver)
        {
            List<Entity.UserReward> userRewards = FindUserRewards();
            foreach (var userReward in userRewards)
            {
                userReward.sync = 0;
                PutUserReward(userReward);
            }
        }
        List<Entity.UserReward> syncUserRewards = FindUserRewardsBySync(0);
        StartCoroutine(PushUserRewards(syncUserRewards));
    }

    /// <summary>
    /// ユーザーデータ全件をサーバーへ同期します
    /// </summary>
    public void SyncUserAll()
    {
        UserManager.Instance.SyncUser();
        UnitManager.Instance.SyncUserUnits();
        UserManager.Instance.SyncUserQuests();
        UserManager.Instance.SyncUserRewards();
    }

    /// <summary>
    /// ユーザーデータ全件をサーバーへアップロードします
    /// </summary>
    public IEnumerator PushUserAll()
    {
        yield return StartCoroutine(UserManager.Instance.Login());
        var user = UserManager.Instance.FindUser();
        var count = 0;
        if (user.sync == 0)
        {
            var coroutine = UserManager.Instance.PushUser(user);
            yield return StartCoroutine(coroutine);
            HTTP.Request httpRequest = null;
            try
            {
                httpRequest = (HTTP.Request)(coroutine.Current);
                if (httpRequest.response.status == 200)
                {
                    count++;
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }
        else
        {
            count++;
        }
        // UnitManager supplies the pending units and their push coroutine, whose Current is read
        // the same way as for the profile.
        List<Entity.UserUnit> userUnits = UnitManager.Instance.FindUserUnitsBySync(0);
        if (userUnits.Count > 0)
        {
            var coroutine = UnitManager.Instance.PushUserUnits(userUnits);
            yield return StartCoroutine(coroutine);
            HTTP.Request httpRequest = null;
            try
            {
                httpRequest = (HTTP.Request)(coroutine.Current);
                if (httpRequest.response.status == 200)
                {
                    count++;
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }
        else
        {
            count++;
        }
        List<Entity.UserQuest> userQuests = UserManager.Instance.FindUserQuestsBySync(0);
        if (userQuests.Count > 0)
        {
            var coroutine = UserManager.Instance.PushUserQuests(userQuests);
            yield return StartCoroutine(coroutine);
            HTTP.Request httpRequest = null;
            try
            {
                httpRequest = (HTTP.Request)(coroutine.Current);
                if (httpRequest.response.status == 200)
                {
                    count++;
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }
        else
        {
            count++;
        }
        List<Entity.UserReward> userRewards = UserManager.Instance.FindUserRewardsBySync(0);
        if (userRewards.Count > 0)
        {
            var coroutine = UserManager.Instance.PushUserRewards(userRewards);
            yield return StartCoroutine(coroutine);
            HTTP.Request httpRequest = null;
            try
            {
                httpRequest = (HTTP.Request)(coroutine.Current);
                if (httpRequest.response.status == 200)
                {
                    count++;
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }
        else
        {
            count++;
        }
        yield return count;
    }

    /// <summary>
    /// DBに保存しているユーザー報酬データと差し出されたデータを同期します
    /// </summary>
    public void UpdateUserReward(Entity.UserReward inputData, Entity.UserReward condition)
    {
        this.userRewardDao.Update(DBManager.Instance.UserDb, inputData, new QueryCondition<Entity.UserReward>().WithEqualConditions(new List<Entity.UserReward>() { condition }));
    }
    /// <summary>
    /// DBに保存しているユーザー報酬データと差し出されたデータを同期します
    /// </summary>
    public void PutUserReward(Entity.UserReward userReward)
    {
        this.userRewardDao.Put(DBManager.Instance.UserDb, userReward);
    }

    public void UpdateUserPurchase(Entity.UserPurchase inputData, Entity.UserPurchase condition)
    {
        this.userPurchaseDao.Update(DBManager.Instance.UserDb, inputData, new QueryCondition<Entity.UserPurchase>().WithEqualConditions(new List<Entity.UserPurchase>() { condition }));
    }

    /// <summary>
    /// ユーザー購入データをサーバーへアップロードします
    /// </summary>
    public IEnumerator PushUserPurchases(List<Entity.UserPurchase> userPurchases)
    {
        if (userPurchases == null || userPurchases.Count < 1)
        {
            yield break;
        }
        if (GameDataManager.GetToken() == null)
        {
            yield return StartCoroutine(Login());
        }
        string url = GameUtils.GetRestURL() + "user/purchases/save?t=" + GameDataManager.GetToken() + "&u=" + userPurchases[0].userId;

        RequestItem<List<Entity.UserPurchase>> requestItem = new RequestItem<List<Entity.UserPurchase>>();
        requestItem.item = userPurchases;
        var json = JsonMapper.ToJson(requestItem);
        var coroutine = AppDataManager.Instance.Post(url, json);
        yield return StartCoroutine(coroutine);
        HTTP.Request httpRequest = null;
        try
        {
            httpRequest = (HTTP.Request)(coroutine.Current);

            // On 200 each sent purchase is set to sync 1, and then every row with sync 1 is
            // deleted, so confirmed purchases do not stay in the table.
            if (httpRequest.response.status == 200)
            {
                long now = GameUtils.Now();
                foreach (Entity.UserPurchase userPurchase in userPurchases)
                {
                    Entity.UserPurchase inputData = new Entity.UserPurchase();
                    inputData.sync = 1;
                    UserManager.Instance.UpdateUserPurchase(inputData, userPurchase);
                }
                Entity.UserPurchase condition = new Entity.UserPurchase();
                condition.sync = 1;
                this.userPurchaseDao.Delete(DBManager.Instance.UserDb, new QueryCondition<Entity.UserPurchase>().WithEqualConditions(new List<Entity.UserPurchase>()
                {
                    condition
                }));

                Debug.Log("returned data:" + httpRequest.response.Text);
                Debug.Log("post Success!!");
            }


        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        yield return httpRequest;
    }

    /// <summary>
    /// ユーザー報酬データをサーバーへアップロードします
    /// </summary>
    public IEnumerator PushUserRewards(List<Entity.UserReward> userRewards)
    {
        if (userRewards == null || userRewards.Count < 1)
        {
            yield break;
        }
        if (GameDataManager.GetToken() == null)
        {
            yield return StartCoroutine(Login());
        }
        string url = GameUtils.GetRestURL() + "user/rewards/save?t=" + GameDataManager.GetToken() + "&u=" + userRewards[0].userId;

        RequestItem<List<Entity.UserReward>> requestItem = new RequestItem<List<Entity.UserReward>>();
        requestItem.item = userRewards;
        var json = JsonMapper.ToJson(requestItem);
        var coroutine = AppDataManager.Instance.Post(url, json);
        yield return StartCoroutine(coroutine);
        HTTP.Request httpRequest = null;
        try
        {
            httpRequest = (HTTP.Request)(coroutine.Current);

            if (httpRequest.response.status == 200)
            {
                long now = GameUtils.Now();
                foreach (Entity.UserReward userReward in userRewards)
                {
                    Entity.UserReward inputData = new Entity.UserReward();
                    inputData.updateTime = now;
                    inputData.sync = 1;
                    UserManager.Instance.UpdateUserReward(inputData, userReward);
                }

                Debug.Log("returned data:" + httpRequest.response.Text);
                Debug.Log("post Success!!");
            }


        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        yield return httpRequest;
    }

    /// <summary>
    /// ユーザー購入データをサーバーへアップロードします
    /// </summary>
    public IEnumerator PushUserPurchase(Entity.UserPurchase userPurchase)
    {
        if (userPurchase == null
            || userPurchase.sync == 1)
        {
            yield break;
        }
        if (GameDataManager.GetToken() == null)
        {
            yield return StartCoroutine(Login());
        }
        string url = GameUtils.GetRestURL() + "user/purchase/save?t=" + GameDataManager.GetToken() + "&u=" + userPurchase.userId;

        RequestItem<Entity.UserPurchase> requestItem = new RequestItem<Entity.UserPurchase>();
        requestItem.item = userPurchase;
        var json = JsonMapper.ToJson(requestItem);
        var coroutine = AppDataManager.Instance.Post(url, json);
        yield return StartCoroutine(coroutine);
        HTTP.Request httpRequest = null;
        try
        {
            httpRequest = (HTTP.Request)(coroutine.Current);

            if (httpRequest.response.status == 200)
            {
                long now = GameUtils.Now();
                Entity.UserPurchase inputData = new Entity.UserPurchase();
                inputData.sync = 1;
                UserManager.Instance.UpdateUserPurchase(inputData, userPurchase);
                this.userPurchaseDao.Delete(DBManager.Instance.UserDb, new QueryCondition<Entity.UserPurchase>().WithEqualConditions(new List<Entity.UserPurchase>()
                {
                    inputData
                }));

                Debug.Log("returned data:" + httpRequest.response.Text);
                Debug.Log("post Success!!");
            }


        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        yield return httpRequest;
    }

    /// <summary>
    /// ユーザー報酬データをサーバーへアップロードします
    /// </summary>
    public IEnumerator PushUserReward(Entity.UserReward userReward)
    {
        if (userReward == null
            || userReward.sync == 1)
        {
            yield break;
        }
        if (GameDataManager.GetToken() == null)
        {
            yield return StartCoroutine(Login());
        }
        string url = GameUtils.GetRestURL() + "user/reward/save?t=" + GameDataManager.GetToken() + "&u=" + userReward.userId;

        RequestItem<Entity.UserReward> requestItem = new RequestItem<Entity.UserReward>();
        requestItem.item = userReward;
        var json = JsonMapper.ToJson(requestItem);
        var coroutine = AppDataManager.Instance.Post(url, json);
        yield return StartCoroutine(coroutine);
        HTTP.Request httpRequest = null;
        try
        {
            httpRequest = (HTTP.Request)(coroutine.Current);

            if (httpRequest.response.status == 200)
            {
                long now = GameUtils.Now();
                Entity.UserReward inputData = new Entity.UserReward();
                inputData.updateTime = now;
                inputData.sync = 1;
                UserManager.Instance.UpdateUserReward(inputData, userReward);

                Debug.Log("returned data:" + httpRequest.response.Text);
                Debug.Log("post Success!!");
            }


        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        yield return httpRequest;
    }

    /// <summary>
    /// Stores the rewards as unsent before pushing, so they stay pending locally if the request
    /// fails.
    /// </summary>
    public void SyncSaveUserRewards(List<Entity.UserReward> userRewards)
    {
        foreach (var userReward in userRewards)
        {
            userReward.sync = 0;
            this.SaveUserReward(userReward);
        }
        StartCoroutine(PushUserRewards(userRewards));
    }

    /// <summary>
    /// Notices are stored as given, with no sync flag change, and no method here pushes them.
    /// </summary>
    public void SaveUserNotices(List<Entity.UserNotice> userNotices)
    {
        foreach (var userNotice in userNotices)
        {
            this.SaveUserNotice(userNotice);
        }
    }

    public void SaveUserNotice(Entity.UserNotice userNotice)
    {
        this.userNoticeDao.Put(DBManager.Instance.UserDb, userNotice);
    }

    /// <summary>
    /// Same save-then-push order as the batch version, for one purchase.
    /// </summary>
    public void SyncSaveUserPurchase(Entity.UserPurchase userPurchase)
    {
        userPurchase.sync = 0;
        this.SaveUserPurchase(userPurchase);
        StartCoroutine(PushUserPurchase(userPurchase));
    }

    /// <summary>
    /// Marks one reward unsent, stores it, then pushes it without waiting.
    /// </summary>
    public void SyncSaveUserReward(Entity.UserReward userReward)
    {
        userReward.sync = 0;
        this.SaveUserReward(userReward);
        StartCoroutine(PushUserReward(userReward));
    }

    /// <summary>
    /// 未送信のユーザークエストデータをサーバーへアップロードします
    /// </summary>
    public void SyncUserQuests()
    {
        if (AppDataManager.Instance.appDataInfo != null && PlayerPrefs.GetInt("SYNCVER", 0) < AppDataManager.Instance.appDataInfo.syncver)
        {
            List<Entity.UserQuest> userQuests = FindUserQuests();
            foreach (var userQuest in userQuests)
            {
                userQuest.sync = 0;
                PutUserQuest(userQuest);
            }
        }
        List<Entity.UserQuest> syncUserQuests = FindUserQuestsBySync(0);
        if (syncUserQuests.Count > 0)
        {
            StartCoroutine(PushUserQuests(syncUserQuests));
        }
    }
    /// <summary>
    /// ユーザークエストデータをサーバーへアップロードします
    /// </summary>
    public IEnumerator PushUserQuests(List<Entity.UserQuest> userQuests)
    {
        if (userQuests == null
            || userQuests.Count < 1)
        {
            yield break;
        }
        if (GameDataManager.GetToken() == null)
        {
            yield return StartCoroutine(Login());
        }
        string url = GameUtils.GetRestURL() + "user/quests/save?t=" + GameDataManager.GetToken() + "&u=" + userQuests[0].userId;

        RequestItem<List<Entity.UserQuest>> requestItem = new RequestItem<List<Entity.UserQuest>>();
        requestItem.item = userQuests;
        var json = JsonMapper.ToJson(requestItem);
        Debug.Log(json);
        var coroutine = AppDataManager.Instance.Post(url, json);
        yield return StartCoroutine(coroutine);
        HTTP.Request httpRequest = null;
        try
        {
            httpRequest = (HTTP.Request)(coroutine.Current);

            if (httpRequest.response.status == 200)
            {
                foreach (Entity.UserQuest userQuest in userQuests)
                {
                    Entity.UserQuest inputData = new Entity.UserQuest();
                    inputData.updateTime = GameUtils.Now();
                    inputData.sync = 1;
                    this.UpdateUserQuest(inputData, userQuest);
                }

                Debug.Log("returned data:" + httpRequest.response.Text);
                Debug.Log("post Success!!");
            }


        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        yield return httpRequest;
    }

    /// <summary>
    /// ユーザークエストデータをサーバーへアップロードします
    /// </summary>
    public IEnumerator PushUserQuest(Entity.UserQuest userQuest)
    {
        if (GameDataManager.GetToken() == null)
        {
            yield return StartCoroutine(Login());
        }
        string url = GameUtils.GetRestURL() + "user/quest/save?t=" + GameDataManager.GetToken() + "&u=" + userQuest.userId;

        RequestItem<Entity.UserQuest> requestItem = new RequestItem<Entity.UserQuest>();
        requestItem.item = userQuest;
        var json = JsonMapper.ToJson(requestItem);
        Debug.Log(json);
        var coroutine = AppDataManager.Instance.Post(url, json);
        yield return StartCoroutine(coroutine);
        HTTP.Request httpRequest = null;
        try
        {
            httpRequest = (HTTP.Request)(coroutine.Current);

            if (httpRequest.response.status == 200)
            {
                Entity.UserQuest inputData = new Entity.UserQuest();
                inputData.updateTime = GameUtils.Now();
                inputData.sync = 1;
                this.UpdateUserQuest(inputData, userQuest);

                Debug.Log("returned data:" + httpRequest.response.Text);
                Debug.Log("post Success!!");
            }


        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        yield return httpRequest;
    }

    /// <summary>
    /// ユーザークエスト情報を保存しサーバーへ送信します
    /// </summary>
    public void SyncSaveUserQuest(int unitId, int level)
    {
        PutUserQuest(unitId, level);
        Entity.UserQuest userQuest = FindUserQuest(unitId, level);
        StartCoroutine(PushUserQuest(userQuest));
    }
    /// <summary>
    /// DBに保存しているユーザークエストデータと差し出されたデータを同期します
    /// </summary>
    public void UpdateUserQuest(Entity.UserQuest inputData, Entity.UserQuest condition)
    {
        this.userQuestDao.Update(DBManager.Instance.UserDb, inputData, new QueryCondition<Entity.UserQuest>().WithEqualConditions(new List<Entity.UserQuest>() { condition }));
    }
    /// <summary>
    /// DBに保存しているユーザークエストデータと差し出されたデータを同期します
    /// </summary>
    public void PutUserQuest(Entity.UserQuest userQuest)
    {
        this.userQuestDao.Put(DBManager.Instance.UserDb, userQuest);
    }
    /// <summary>
    /// Counts a win for one unit and level. An existing row gets numberOfWin + 1 (2 becomes 3),
    /// sync 0 and a new updateTime; otherwise a new row starts at 1 win with the profile's userId.
    /// </summary>
    public void PutUserQuest(int unitId, int level)
    {
        Entity.UserQuest userQuest = FindUserQuest(unitId, level);
        Entity.User user = UserManager.Instance.FindUser();
        if (userQuest != null)
        {
            Entity.UserQuest outputData = new Entity.UserQuest();
            long now = GameUtils.Now();
            outputData.updateTime = now;
            outputData.sync = 0;
            outputData.numberOfWin = userQuest.numberOfWin + 1;
            this.UpdateUserQuest(outputData, userQuest);
        }
        else
        {
            Entity.UserQuest outputData = new Entity.UserQuest();
            outputData.userId = user.userId;
            outputData.unitId = unitId;
            outputData.level = level;
            outputData.numberOfWin = 1;
            outputData.sync = 0;
            long now = GameUtils.Now();
            outputData.creationTime = now;
            outputData.updateTime = now;
            this.userQuestDao.Put(DBManager.Instance.UserDb, outputData);
        }
    }


    /// <summary>
    /// Stores the first-run gift (100 of item 1, reward type 3) as unsent, so the next reward sync
    /// sends it; InitUserData calls it for a new profile.
    /// </summary>
    public void CreateUserReward()
    {
        Entity.User user = FindUser();
        Entity.UserReward userReward = new Entity.UserReward();
        userReward.rewardName = "運営からのプレゼント";
        userReward.userId = user.userId;
        userReward.rewardTypeId = 3;
        userReward.removed = 0;
        userReward.itemNum = 100;
        userReward.itemId = 1;
        string guidStr = System.Guid.NewGuid().ToString();
        long now = GameUtils.Now();
        userReward.rewardId = guidStr;
        userReward.distTime = now;
        userReward.updateTime = now;
        userReward.creationTime = now;
        userReward.sync = 0;
        SaveUserReward(userReward);
    }

    /// <summary>
    /// Only a combo count of 16 or more reaches the preference. A stored value of 0 or 1 ends as 1,
    /// and a value above 1 is left as it is.
    /// </summary>
    public void SetRecommandReview(int maxComboNumber)
    {

        if (maxComboNumber < 16)
        {
            return;
        }

        if (PlayerPrefs.GetInt("DEMAND_REVIEW", 0) > 1)
        {
            return;
        }

        PlayerPrefs.SetInt("DEMAND_REVIEW", 1);
    }
}
