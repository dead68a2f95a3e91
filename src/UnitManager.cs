/*
 * Manages a player's units on top of two SQLite databases. Master unit data is read from MasterDb
 * through CreateUnitQueryStatement, which wraps a Unit SELECT in a join with type, rarity, arm and
 * tactic tables; owned units live in UserDb and are also pushed to a REST endpoint. Writes follow
 * one pattern: set sync to 0, save locally, then start PushUserUnit or PushUserUnits, which mark
 * rows sync 1 only after an HTTP 200, so SyncUserUnits can resend whatever is still 0 at startup.
 * Party and enemy-wave builders turn rows into Model.Unit objects and request their sprites, and
 * CreateBattleUnit turns a model into a scene object with range markers and a status canvas.
 * Growth actions check limits, spend gold, ruby or medals on the passed User, and save both user
 * and unit, while unit rows and sprites are memoized in GlobalCache.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Entity;
using Model;
using UnityEngine.UI;

/// <summary>
/// One scene-wide instance reached through Instance; pushes started with StartCoroutine here stop
/// if this component's GameObject is deactivated or destroyed.
/// </summary>
public class UnitManager : SingletonMonoBehaviourFast<UnitManager>
{
    public enum GachaType
    {
        Rare = 0,
        Normal = 1
    }

    /// <summary>
    /// Advent takes 1 implicitly. GetQuestNo and FindScoutUnits branch on it: Normal reads units
    /// with a quest sort order, Advent those with an advent sort order.
    /// </summary>
    public enum ScoutType
    {
        Normal = 0,
        Advent
    }

    /// <summary>
    /// Owned units; every call through this DAO in this class goes to UserDb.
    /// </summary>
    public GenericDao<Entity.UserUnit> userUnitDao = new GenericDao<Entity.UserUnit>();
    public GenericDao<Entity.QuestUnit> questUnitDao = new GenericDao<Entity.QuestUnit>();
    /// <summary>
    /// Master unit rows, read from MasterDb, mostly through the CreateUnitQueryStatement join so
    /// the derived columns are filled.
    /// </summary>
    public GenericDao<Entity.Unit> unitDao = new GenericDao<Entity.Unit>();
    public GenericDao<Entity.Accessory> accessoryDao = new GenericDao<Entity.Accessory>();
    public GenericDao<Entity.Arm> armDao = new GenericDao<Entity.Arm>();
    public GenericDao<Entity.Gacha> gachaDao = new GenericDao<Entity.Gacha>();

    // レベルアップに必要な経験値計算
    public int additionalUnitExp = 30;
    /// <summary>
    /// Both values are overwritten from the rarity on each GetRequiredUnitExpToTheNextLevel call,
    /// so these initializers only hold until the first such call.
    /// </summary>
    public int baseUnitExp = 60;

    #region ユーザユニット
    
    /// <summary>
    /// パーティのCharacterを取得、戦闘用に設定する
    /// </summary>
    /// <returns></returns>
    public List<Model.Unit> CreateUserPartyModelUnits(){
        // The leader comes first in this list, followed by random others picked by
        // FindRandomPartyUserUnits.
        var userPartyUnits = FindRandomPartyUserUnits();
        var fixUserPartyUnits = new List<Entity.UserUnit>();
        // Counts non-leader members starting at 1: once it reaches 5 further non-leaders are
        // skipped, so at most four join beside the leader. With six units and the leader at index
        // 2, the leader plus the first four others are kept.
        int num = 1;
        for (int i = 0; i < userPartyUnits.Count; i++) {
            // Leader entries bypass the cap and are always kept.
            if(userPartyUnits[i].leader == 1){
                Entity.UserUnit unit = userPartyUnits[i];
                fixUserPartyUnits.Add(userPartyUnits[i]);
                // Asset names follow unit_<size>_<id> for the map sprite and unit_f_<size>_<id>
                // for the battle sprite, with size picked from the screen width; each name is
                // passed as both arguments.
                string mapAsset = "unit_"+ GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_"+ unit.unitId;
                string battleUnitAsset = "unit_f_"+GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_"+ unit.unitId;
                BaseLoader.Instance.ChangeSpriteFromAssetBundle(battleUnitAsset, battleUnitAsset);
                BaseLoader.Instance.ChangeSpriteFromAssetBundle(mapAsset, mapAsset);
                continue;
            }
            if(num >= 5){
                continue;
            }
            string mapAsset2 = "unit_"+ GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_"+ userPartyUnits[i].unitId;
            string battleUnitAsset2 = "unit_f_"+GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_"+ userPartyUnits[i].unitId;
            BaseLoader.Instance.ChangeSpriteFromAssetBundle(mapAsset2, mapAsset2);
            BaseLoader.Instance.ChangeSpriteFromAssetBundle(battleUnitAsset2, battleUnitAsset2);
            fixUserPartyUnits.Add(userPartyUnits[i]);
            num++;
        }
        return UnitManager.Instance.CreateModelPartyUserUnits(fixUserPartyUnits);
    }

    public List<Model.Unit> CreateUserDefaultPartyModelUnits(){
        // Reads the defaultParty = 1 master ids and returns the matching owned rows; default units
        // the player does not own are simply absent.
        var userPartyUnits = FindUserUnitByUnitIds(FindDefaultPartyUnitId());
        for (int i = 0; i < userPartyUnits.Count; i++) {
            string mapAsset = "unit_"+ GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_"+ userPartyUnits[i].unitId;
            string battleUnitAsset = "unit_f_"+GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_"+ userPartyUnits[i].unitId;
            BaseLoader.Instance.ChangeSpriteFromAssetBundle(mapAsset, mapAsset);
            BaseLoader.Instance.ChangeSpriteFromAssetBundle(battleUnitAsset, battleUnitAsset);
            // Clears leader on these fetched objects only; nothing is saved here, so the database
            // keeps its leader row while the resulting models carry no leader.
            userPartyUnits[i].leader = 0;
        }
        return UnitManager.Instance.CreateModelPartyUserUnits(userPartyUnits);
    }

    /// <summary>
    /// Builds waves keyed 1..wave, each holding baseNumber copies of the same enemy at the given
    /// turn, with advent scaling off. For wave 2 and baseNumber 3 the result has keys 1 and 2 with
    /// three units each.
    /// </summary>
    public Dictionary<int, List<Model.Unit>> CreateTrainingQuestUnits(int unitId, int level, int turn, int wave, int baseNumber)
    {
        var sqlId = "SELECT * FROM Unit WHERE unitId = " + unitId;
        Debug.Log(CreateUnitQueryStatement(sqlId));
        Entity.Unit unitEntity = unitDao.GetOne(DBManager.Instance.MasterDb, CreateUnitQueryStatement(sqlId));

        var units = new Dictionary<int, List<Model.Unit>>();
        for (int i = 1; i <= wave; i++)
        {
            if (!units.ContainsKey(i))
            {
                units[i] = new List<Model.Unit>();
            }

            for (int j = 0; j < baseNumber; j++)
            {
                int randLevel = turn;
                units[i].Add(CreateModelEnemyUnit(unitId, level, randLevel, false, false));
            }
        }

        return units;
    }

    /// <summary>
    /// Returns enemies per wave keyed from 1. A boss unit gets baseNumber - 1 random supporters
    /// plus itself at the end of each wave; any other unit is repeated baseNumber times.
    /// </summary>
    public Dictionary<int, List<Model.Unit>> CreateQuestUnits(int unitId, int level, int turn, int wave, int baseNumber, bool isAdvent, bool isRandom = true)
    {
        var sqlId = "SELECT * FROM Unit WHERE unitId = " + unitId;
        Debug.Log(CreateUnitQueryStatement(sqlId));
        Entity.Unit unitEntity = unitDao.GetOne(DBManager.Instance.MasterDb, CreateUnitQueryStatement(sqlId));

        var units = new Dictionary<int, List<Model.Unit>>();
        // boss is a master flag column; 1 switches to the mixed wave layout.
        if(unitEntity.boss == 1)
        {
            List<Entity.Unit> supportUnits = null;
            // A rarity-1 boss draws supporters from other rarity-1 quest units that are not
            // default party members.
            if (unitEntity.unitRarityId == 1)
            {
                supportUnits = unitDao.Get(DBManager.Instance.MasterDb, 
                                           CreateUnitQueryStatement("SELECT * FROM Unit WHERE unitId != " + unitId + " AND unitRarityId = 1 AND defaultParty = 0 AND questSortOrder != 0 "));
            }
            else
            {
                // Otherwise the search walks down from one rarity below the boss and stops at the
                // first rarity that has candidates. A rarity-4 boss tries 3, then 2, 1 and 0; if
                // every one is empty, supportUnits is the last, empty list.
                for(int j = 1; j < 5;j++)
                {
                    supportUnits = unitDao.Get(DBManager.Instance.MasterDb, 
                                               CreateUnitQueryStatement("SELECT * FROM Unit WHERE unitId != " + unitId + " AND unitRarityId = " + (unitEntity.unitRarityId -j) + " AND defaultParty = 0 AND questSortOrder != 0 "));
                    if(supportUnits.Count > 0){
                        break;
                    }
                }
            }
            for (int i = 1; i <= wave; i++)
            {
                if (!units.ContainsKey(i))
                {
                    units[i] = new List<Model.Unit>();
                }
                // Supporters are drawn with replacement, so the same unit can appear several times
                // in one wave.
                for(int j = 0; j < baseNumber-1; j++){
                    int rand = GameUtils.Rand.Next(0, supportUnits.Count);
                    int randLevel = turn;
                    // With isRandom the supporter's turn is drawn from Rand.Next with bounds turn
                    // and turn + 2; otherwise it equals turn.
                    if(isRandom){
                        randLevel = GameUtils.Rand.Next(turn, turn + 2);
                    }
                    int? subUnitId = supportUnits[rand].unitId;
                    // Each supporter's level comes from the quest level scaled by its own rarity,
                    // not the boss's.
                    int subUnitLevel = GameUtils.CalcQuestUnitLevel(level, supportUnits[rand].unitRarityId.Value, isAdvent);
                    var subModelUnit = new Model.Unit(supportUnits[rand], subUnitLevel, randLevel, false);
                    subModelUnit.TacticLevel = GameUtils.CalcQuestTacticLevel(level);
                    units[i].Add(subModelUnit);
                    string subBattleUnitAsset = "unit_f_"+GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_"+ subUnitId;
                    // Supporters load their map sprite from the tile-size bundle while the battle
                    // sprite uses the full-size bundle; the party builders above use full size for
                    // both.
                    string subMapAsset = "unit_"+GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_"+ subUnitId;
                    BaseLoader.Instance.ChangeSpriteFromAssetBundle(subBattleUnitAsset, subBattleUnitAsset);
                    BaseLoader.Instance.ChangeSpriteFromAssetBundle(subMapAsset, subMapAsset);
                }
                // bossを入れる
                int bossUnitLevel = GameUtils.CalcQuestUnitLevel(level, unitEntity.unitRarityId.Value, isAdvent);
                // In advent quests the boss's turn value drops by one, floored at 0: turn 3
                // becomes 2 and turn 0 stays 0.
                int turn2 = turn;
                if (isAdvent)
                {
                    turn2 = Mathf.Max(turn2 - 1, 0);
                }
                // Only the boss is created with the leader flag set, and it is appended last,
                // after its supporters.
                var modelUnit = new Model.Unit(unitEntity, bossUnitLevel, turn2, true);
                modelUnit.TacticLevel = GameUtils.CalcQuestTacticLevel(level);
                Model.Unit bossUnit = modelUnit;
                units[i].Add(bossUnit);
            }
        }
        else
        {
            for (int i = 1; i <= wave; i++)
            {
                if (!units.ContainsKey(i))
                {
                    units[i] = new List<Model.Unit>();
                }
                for (int j = 0; j < baseNumber; j++)
                {
                    int randLevel = turn;
                    if(isRandom){
                        randLevel = GameUtils.Rand.Next(turn, turn);
                    }
                    // isAdvent is forwarded so the enemy level uses advent scaling.
                    units[i].Add(CreateModelEnemyUnit(unitId, level, randLevel, false, isAdvent));
                }
            }
        }

        return units;
    }
    #endregion ユーザユニット

    /// <summary>
    /// Reads only the first row of the QuestMaxLevel table; an empty table yields 0.
    /// </summary>
    public int FindQuestMaxLevel()
    {
        string sql = " SELECT questMaxLevel FROM QuestMaxLevel";
        SQLiteQuery query = new SQLiteQuery (DBManager.Instance.MasterDb, sql);
        int maxLevel = 0;
        while (query.Step()) {
            maxLevel = query.GetInteger("questMaxLevel");
            break;
        } 
        query.Release ();
        return maxLevel;
    }
    
    /// <summary>
    /// Returns a 1-based position in the sort-order list for the scout type: the third advent unit
    /// returns 3. An id missing from the list gives IndexOf -1 and so 0.
    /// </summary>
    public int GetQuestNo(int unitId, ScoutType scoutType){
        
        if(scoutType == ScoutType.Advent){
            return FindAdventQuestUnitIdsOrderBySortOrderAsc().IndexOf(unitId)+1;
        }else if(scoutType == ScoutType.Normal){
            return FindNormalQuestUnitIdsOrderBySortOrderAsc().IndexOf(unitId)+1;
        }
        // Reached only for values outside the two declared members.
        return 1;
    }
    
    /// <summary>
    /// Advent quest units are those with questSortOrder 0 and a non-zero adventSortOrder, default
    /// party excluded; rows come back with the joined columns filled.
    /// </summary>
    public List<Entity.Unit> FindAdventQuestUnitsOrderByAdventSortOrderAsc()
    {
        string sqlId = " SELECT * FROM Unit WHERE questSortOrder = 0 AND adventSortOrder != 0 AND defaultParty = 0 ORDER BY adventSortOrder ASC";
        return unitDao.Get(DBManager.Instance.MasterDb, CreateUnitQueryStatement(sqlId));
    }
    
    /// <summary>
    /// Raw query without the join wrapper and without ORDER BY, so the order is whatever SQLite
    /// returns.
    /// </summary>
    public List<int> FindDefaultPartyUnitId()
    {
        string sqlStr = " SELECT unitId FROM Unit WHERE defaultParty = 1";
        SQLiteQuery query = new SQLiteQuery (DBManager.Instance.MasterDb, sqlStr);
        List<int> unitIds = new List<int>();
        while (query.Step()) {
            unitIds.Add(query.GetInteger("unitId"));
        }
        query.Release ();
        return unitIds;
    }

    /// <summary>
    /// Same filter as FindAdventQuestUnitsOrderByAdventSortOrderAsc but ids only; GetQuestNo relies
    /// on this ORDER BY to number advent quests.
    /// </summary>
    public List<int> FindAdventQuestUnitIdsOrderBySortOrderAsc()
    {
        string sqlStr = " SELECT unitId FROM Unit WHERE questSortOrder = 0 AND adventSortOrder != 0 AND defaultParty = 0 ORDER BY adventSortOrder ASC";
        SQLiteQuery query = new SQLiteQuery (DBManager.Instance.MasterDb, sqlStr);
        List<int> unitIds = new List<int>();
        while (query.Step()) {
            unitIds.Add(query.GetInteger("unitId"));
        }
        query.Release ();
        return unitIds;
    }

    public List<int> FindNormalQuestUnitIdsOrderBySortOrderAsc()
    {
        // Normal quest units are the mirror case: non-zero questSortOrder and zero
        // adventSortOrder, default party excluded.
        string sqlStr = " SELECT unitId FROM Unit WHERE questSortOrder != 0 AND adventSortOrder = 0 AND defaultParty = 0  ORDER BY questSortOrder ASC ";
        SQLiteQuery query = new SQLiteQuery (DBManager.Instance.MasterDb, sqlStr);
        List<int> unitIds = new List<int>();
        while (query.Step()) {
            unitIds.Add(query.GetInteger("unitId"));
        }
        query.Release ();
        return unitIds;
    }

    public List<int> FindUnitIds()
    {
        // Every master unit id, including default party members.
        string sqlStr = " SELECT unitId FROM Unit";
        SQLiteQuery query = new SQLiteQuery (DBManager.Instance.MasterDb, sqlStr);
        List<int> unitIds = new List<int>();
        while (query.Step()) {
            unitIds.Add(query.GetInteger("unitId"));
        }
        query.Release ();
        return unitIds;
    }
    
    /// <summary>
    /// Gacha rows for one gachaTypeId; a unit listed twice for that type appears twice in the
    /// result.
    /// </summary>
    public List<int> FindGachaUnitIds(int gachaTypeId)
    {
        string sqlStr = "SELECT * FROM Gacha WHERE gachaTypeId = " + gachaTypeId;
        SQLiteQuery query = new SQLiteQuery (DBManager.Instance.MasterDb, sqlStr);
        List<int> unitIds = new List<int>();
        while (query.Step()) {
            unitIds.Add(query.GetInteger("unitId"));
        }
        query.Release ();
        return unitIds;
    }

    public List<int> FindAdventQuestUnitIds()
    {
        // Same units as the ordered advent list but in no set order; == is SQLite's equality, the
        // same as =.
        string sqlStr = " SELECT unitId FROM Unit WHERE questSortOrder == 0 AND adventSortOrder != 0 AND defaultParty = 0";
        SQLiteQuery query = new SQLiteQuery (DBManager.Instance.MasterDb, sqlStr);
        List<int> unitIds = new List<int>();
        while (query.Step()) {
            unitIds.Add(query.GetInteger("unitId"));
        }
        query.Release ();
        return unitIds;
    }

    public List<int> FindNormalQuestUnitIds()
    {
        string sqlStr = " SELECT unitId FROM Unit WHERE questSortOrder != 0 AND adventSortOrder = 0 AND defaultParty = 0";
        SQLiteQuery query = new SQLiteQuery (DBManager.Instance.MasterDb, sqlStr);
        List<int> unitIds = new List<int>();
        while (query.Step()) {
            unitIds.Add(query.GetInteger("unitId"));
        }
        query.Release ();
        return unitIds;
    }

    /// <summary>
    /// Returns master rows keyed by unitId; if the join produced two rows for one id, only the
    /// first is kept.
    /// </summary>
    public Dictionary<int, Entity.Unit> FindQuestUnitsOrderByQuestSortOrderAsc()
    {
        string sqlId = " SELECT * FROM Unit WHERE questSortOrder != 0 AND adventSortOrder = 0 AND defaultParty = 0 ORDER BY questSortOrder ASC ";
        var units = unitDao.Get(DBManager.Instance.MasterDb, CreateUnitQueryStatement(sqlId));

        var result = new Dictionary<int, Entity.Unit>();
        for (int i = 0; i < units.Count; i++)
        {
            if (!result.ContainsKey(units[i].unitId.Value))
            {
                result.Add(units[i].unitId.Value, units[i]);
            }
        }
        return result;
    }

    public Dictionary<int, Entity.Unit> FindGachaQuestUnits()
    {
        // Units with neither a quest nor an advent sort order and no default party flag, keyed by
        // unitId; GetGachaUnit uses the same filter.
        string sqlId = " SELECT * FROM Unit WHERE questSortOrder = 0 AND adventSortOrder = 0 AND defaultParty = 0";
        var units = unitDao.Get(DBManager.Instance.MasterDb, CreateUnitQueryStatement(sqlId));

        var result = new Dictionary<int, Entity.Unit>();
        for (int i = 0; i < units.Count; i++)
        {
            if (!result.ContainsKey(units[i].unitId.Value))
            {
                result.Add(units[i].unitId.Value, units[i]);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the most recently created owned unit whose master row is in the gacha-only set, or 0
    /// when none is owned. The order comes from FindUserUnitIds, which sorts by creationTime
    /// descending.
    /// </summary>
    public int GetGachaUnit()
    {
        // クエストで未入手のガチャ対象を取得
        string sqlStr = " SELECT UnitId FROM Unit WHERE questSortOrder = 0 AND adventSortOrder = 0 AND defaultParty = 0";
        SQLiteQuery query = new SQLiteQuery (DBManager.Instance.MasterDb, sqlStr);
        List<int> unitIds = new List<int>();
        while (query.Step()) {
            unitIds.Add(query.GetInteger("unitId"));
        }
        query.Release ();
        
        // 未入手でクエストのガチャ対象を取得
        List<int> userUnitIds = FindUserUnitIds();
        for(int i = 0; i < userUnitIds.Count; i++){
            // List.Contains is a linear scan, so the cost grows with owned units times gacha
            // units.
            if(unitIds.Contains(userUnitIds[i])){
                return userUnitIds[i];
            }
        }
        return 0;
    }
    
    /// <summary>
    /// Any unit with a positive questSortOrder, in quest order; unlike the normal quest id queries,
    /// this keeps advent and default party rows if they also have a quest order.
    /// </summary>
    public List<Entity.Unit> FindQuestUnits()
    {
        string sqlId = " SELECT * FROM Unit WHERE questSortOrder > 0 ORDER BY questSortOrder ASC ";
        return unitDao.Get(DBManager.Instance.MasterDb, CreateUnitQueryStatement(sqlId));
    }
    
    /// <summary>
    /// First matching row only; an unknown id gives 0, the same value as a unit with no quest
    /// order.
    /// </summary>
    public int FindQuestSortOrderByUnitId(int unitId){
        string sqlStr = " SELECT questSortOrder FROM Unit WHERE unitId = " + unitId;        
        SQLiteQuery query = new SQLiteQuery (DBManager.Instance.MasterDb, sqlStr);
        int questSortOrder = 0;
        while (query.Step()) {
            questSortOrder = query.GetInteger("questSortOrder");
            break;
        }
        query.Release ();
        return questSortOrder;
    }

    #region ユーザユニット

    /// <summary>
    /// ユーザユニットを保存する
    /// </summary>
    /// <param name="userUnits"></param>
    public void PutUserUnits(List<Entity.UserUnit> userUnits)
    {
        // Writes rows as they are, sync flag included; callers that want a resend set sync to 0
        // first.
        foreach (Entity.UserUnit userUnit in userUnits) {
            userUnitDao.Put(DBManager.Instance.UserDb, userUnit);
        }
    }

    /// <summary>
    /// Reconciles local units with the server along one of three paths, checked in order.
    /// </summary>
    public void SyncUserUnits()
    {
        var partyUnitCounts = SingletonMonoBehaviourFast<UnitManager>.Instance.CountPartyUnits();
        // No rows at all is treated as the first launch: the default party is created, stored and
        // pushed.
        if (partyUnitCounts == 0) {
            // 初めての起動
            var units = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateDefaultParty();
            SingletonMonoBehaviourFast<UnitManager>.Instance.PutUserUnits(units);
            StartCoroutine(SingletonMonoBehaviourFast<UnitManager>.Instance.PushUserUnits(units));
        }
        else if(AppDataManager.Instance.appDataInfo != null && PlayerPrefs.GetInt("SYNCVER", 0) < AppDataManager.Instance.appDataInfo.syncver)
        {
            // Taken when the server's syncver exceeds the SYNCVER preference (0 when unset): every
            // owned unit is marked unsynced, saved and pushed again in one batch.
            var units = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUserUnits();
            foreach (var userUnit in units)
            {
                userUnit.sync = 0;
            }
            SingletonMonoBehaviourFast<UnitManager>.Instance.PutUserUnits(units);
            StartCoroutine(SingletonMonoBehaviourFast<UnitManager>.Instance.PushUserUnits(units));
        }
        else{
            // Normal path: only rows still at sync 0, left by failed or interrupted pushes, are
            // resent; nothing starts when every row is synced.
            var units = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUserUnitsBySync(0);
            if (units.Count > 0)
            {
                StartCoroutine(SingletonMonoBehaviourFast<UnitManager>.Instance.PushUserUnits(units));
            }
        }
    }
    
    /// <summary>
    /// Clears sync and stores locally before the network call, so if the push fails the row stays
    /// at 0 and SyncUserUnits resends it later.
    /// </summary>
    public void SyncSaveUserUnit(Entity.UserUnit userUnit)
    {
        userUnit.sync = 0;
        userUnitDao.Put(DBManager.Instance.UserDb, userUnit);
        StartCoroutine(PushUserUnit(userUnit));
    }
    
    /// <summary>
    /// Posts one unit and, on HTTP 200, marks it synced. Null or already synced units end at once,
    /// and a missing token triggers a login first.
    /// </summary>
    public IEnumerator PushUserUnit(Entity.UserUnit userUnit)
    {
        if (userUnit == null || userUnit.sync == 1)
        {
            yield break;
        }
        if (GameDataManager.GetToken() == null)
        {
            yield return StartCoroutine(UserManager.Instance.Login());
        }
        // The token and the unit's userId go in the query string; the body is the unit wrapped in
        // RequestItem as JSON.
        var url = GameUtils.GetRestURL() + "user/unit/save?t=" + GameDataManager.GetToken() + "&u=" + userUnit.userId;
        RequestItem<Entity.UserUnit> requestItem = new RequestItem<Entity.UserUnit>();
        requestItem.item = userUnit;
        var json = JsonMapper.ToJson(requestItem);
        Debug.Log(json);
        var coroutine = AppDataManager.Instance.Post(url, json);
        // Waits for the post to finish; the coroutine's final Current is cast to HTTP.Request
        // below.
        yield return StartCoroutine(coroutine);

        HTTP.Request httpRequest = null;
        try
        {
            // A failed cast, a null request or a missing response throws here and lands in the
            // catch, which only logs, so sync stays at 0.
            httpRequest = (HTTP.Request)coroutine.Current;
            if (httpRequest.response.status == 200)
            {
                Entity.UserUnit td2 = new Entity.UserUnit();
                td2.updateTime = GameUtils.Now();
                td2.sync = 1;
                // Only updateTime and sync are written, with userUnit itself passed as the match
                // condition.
                UpdateUserUnit(td2, userUnit);
                Debug.Log("returned data:" + httpRequest.response.Text);
                Debug.Log("post Success!!");
            }
        } catch (Exception e)
        {
            Debug.Log(e);
        }

        // Yields the request, null on failure, so a caller holding this enumerator can read it
        // from Current.
        yield return httpRequest;
    }

    /// <summary>
    /// Batch form of PushUserUnit: the whole list goes in one request and, on 200, each unit is
    /// marked synced with one shared timestamp.
    /// </summary>
    public IEnumerator PushUserUnits(List<Entity.UserUnit> userUnits)
    {
        // Unlike PushUserUnit, already synced units in the list are not filtered out.
        if (userUnits == null || userUnits.Count < 1)
        {
            yield break;
        }
        if (GameDataManager.GetToken() == null)
        {
            yield return StartCoroutine(UserManager.Instance.Login());
        }
        // The first unit's userId is used for the whole batch, so the list is expected to belong
        // to one user.
        var url = GameUtils.GetRestURL() + "user/units/save?t=" + GameDataManager.GetToken() + "&u=" + userUnits[0].userId;
        RequestItem<List<Entity.UserUnit>> requestItem = new RequestItem<List<Entity.UserUnit>>();
        requestItem.item = userUnits;
        var json = JsonMapper.ToJson(requestItem);
        Debug.Log(json);
        var coroutine = AppDataManager.Instance.Post(url, json);
        yield return StartCoroutine(coroutine);

        HTTP.Request req = null;
        try
        {
            req = (HTTP.Request)coroutine.Current;
            if (req.response.status == 200)
            {
                var now = GameUtils.Now();
                foreach (var userUnit in userUnits)
                {
                    Entity.UserUnit td2 = new Entity.UserUnit();
                    td2.updateTime = now;
                    td2.sync = 1;
                    // One update per unit, each matched by that unit's own fields.
                    UpdateUserUnit(td2, userUnit);
                }
                Debug.Log("returned data:" + req.response.Text);
                Debug.Log("post Success!!");
            }
        } catch (Exception e)
        {
            Debug.Log(e);
        }

        yield return req;
    }

    #endregion ユーザユニット

    /// <summary>
    /// 指定のユニットidのレアリティを取得します
    /// </summary>
    /// <param name="unitId"></param>
    /// <returns></returns>
    public int FindUnitRarity(int unitId) 
    {
        // Returns 0 when the id has no master row.
        var query = new SQLiteQuery(DBManager.Instance.MasterDb, "SELECT unitRarityId FROM Unit WHERE unitId = " + unitId);
        int unitRarityId = 0;
        while (query.Step()) { 
            unitRarityId = query.GetInteger("unitRarityId");  
            break;
        } 
        query.Release ();

        return unitRarityId;
    }

    /// <summary>
    /// ユニットidを指定して、ユニット情報を取得します
    /// </summary>
    /// <param name="unitId"></param>
    /// <returns></returns>
    public Entity.Unit FindUnit(int unitId)
    {
        // A cached null counts as a miss, so ids without a master row are queried again on every
        // call.
        if (Singleton<GlobalCache>.Instance.Units.ContainsKey(unitId) && Singleton<GlobalCache>.Instance.Units[unitId] != null)
        {
            return Singleton<GlobalCache>.Instance.Units[unitId];
        }
        var sqlId = "SELECT * FROM Unit WHERE unitId = " + unitId;
        Debug.Log(CreateUnitQueryStatement(sqlId));
        Entity.Unit unitEntity = unitDao.GetOne(DBManager.Instance.MasterDb, CreateUnitQueryStatement(sqlId));
        // Stores whatever the DAO returned, which may be null, under the id.
        Singleton<GlobalCache>.Instance.Units[unitId] = unitEntity;
        return unitEntity;
    }

    /// <summary>
    /// ユニット情報を取得します
    /// </summary>
    /// <returns></returns>
    public List<Entity.Unit> FindUnits()
    {
        var sqlId = "SELECT * FROM Unit";
        List<Entity.Unit> units = unitDao.Get(DBManager.Instance.MasterDb, CreateUnitQueryStatement(sqlId));

        return units;
    }

    /// <summary>
    /// 除外対象のユニットIDを指定to、ユニット情報を取得します
    /// </summary>
    /// <param name="exclusionUnitIds"></param>
    /// <returns></returns>
    public List<Entity.Unit> FindUnits(string[] exclusionUnitIds)
    {
        // The excluded ids are joined with commas into NOT IN, so {"3","7"} gives NOT IN (3,7);
        // the strings are placed into the SQL as written.
        var sqlId = "SELECT * FROM Unit WHERE unitId NOT IN (" + string.Join(",", exclusionUnitIds) + ")";
        List<Entity.Unit> units = unitDao.Get(DBManager.Instance.MasterDb, CreateUnitQueryStatement(sqlId));

        return units;
    }

    /// <summary>
    /// ガチャ抽選用Character取得
    /// </summary>
    ///<param name="exclusionUnitIds">除外対象のユニットIDを指定</param>
    /// <returns>🌟🌟🌟🌟 レアリティ(normal)</returns>
    public List<Entity.Unit> FindNormalScoutUnits(string[] exclusionUnitIds)
    {
        // Candidates for normal scouting: any non-default unit with a quest sort order, minus the
        // excluded ids; adventSortOrder is not checked here.
        var sqlId = "SELECT * FROM Unit WHERE questSortOrder != 0 AND defaultParty = 0 AND unitId NOT IN (" + string.Join(",", exclusionUnitIds) + ") ORDER BY questSortOrder ASC";
        List<Entity.Unit> units = unitDao.Get(DBManager.Instance.MasterDb, CreateUnitQueryStatement(sqlId));

        return units;
    }

    /// <summary>
    /// ガチャ抽選用Character取得
    /// </summary>
    /// <returns>🌟🌟🌟🌟 レアリティ(normal)</returns>
    public List<Entity.Unit> FindNormalScoutUnits()
    {
        var sqlId = "SELECT * FROM Unit WHERE questSortOrder != 0 AND defaultParty = 0 ORDER BY questSortOrder ASC";
        List<Entity.Unit> units = unitDao.Get(DBManager.Instance.MasterDb, CreateUnitQueryStatement(sqlId));

        return units;
    }

    /// <summary>
    /// ガチャ抽選用Character取得
    /// </summary>
    ///<param name="exclusionUnitIds">除外対象のユニットIDを指定</param>
    /// <returns>🌟🌟🌟🌟 レアリティ(normal)</returns>
    public List<Entity.Unit> FindAdventScoutUnits(string[] exclusionUnitIds)
    {
        // Advent counterpart: any non-default unit with an advent sort order, minus the excluded
        // ids.
        var sqlId = "SELECT * FROM Unit WHERE adventSortOrder != 0 AND defaultParty = 0 AND unitId NOT IN (" + string.Join(",", exclusionUnitIds) + ") ORDER BY adventSortOrder ASC";
        List<Entity.Unit> units = unitDao.Get(DBManager.Instance.MasterDb, CreateUnitQueryStatement(sqlId));

        return units;
    }

    /// <summary>
    /// ガチャ抽選用Character取得
    /// </summary>
    /// <returns>🌟🌟🌟🌟 レアリティ(normal)</returns>
    public List<Entity.Unit> FindAdventScoutUnits()
    {
        var sqlId = "SELECT * FROM Unit WHERE adventSortOrder != 0 AND defaultParty = 0 ORDER BY adventSortOrder ASC";
        List<Entity.Unit> units = unitDao.Get(DBManager.Instance.MasterDb, CreateUnitQueryStatement(sqlId));

        return units;
    }
    
    /// <summary>
    /// ガチャ抽選用Character取得
    /// </summary>
    /// <returns>🌟🌟🌟🌟 レアリティ(normal)</returns>
    public List<Entity.Unit> FindScoutUnits(ScoutType scoutType)
    {
        // Owned units are excluded so a scout only offers units the player lacks.
        List<Entity.UserUnit> userUnits = FindUserUnits();
        // ユーザが1体も所持していない場合
        if (userUnits.Count == 0)
        {
            if (scoutType == ScoutType.Normal)
            {
                return FindNormalScoutUnits();
            } else
            {
                return FindAdventScoutUnits();
            }
        } else
        {
            // Owned ids become the exclusion list; the no-units case went to the overloads without
            // NOT IN, so the list passed on here is never empty.
            string[] exclusionUnitIds = new string[userUnits.Count];
            for (int i = 0; i < userUnits.Count; i++)
            {
                exclusionUnitIds[i] = userUnits[i].unitId.ToString();
            }

            if (scoutType == ScoutType.Normal)
            {
                return FindNormalScoutUnits(exclusionUnitIds);
            } else
            {
                return FindAdventScoutUnits(exclusionUnitIds);
            }

        }
    }

    /// <summary>
    /// 所持しているユニットを取得
    /// </summary>
    /// <returns>ユニットリスト</returns>
    public List<Entity.UserUnit> FindUserUnits()
    {
        var units = userUnitDao.Get(DBManager.Instance.UserDb);
        return units;
    }
    
    /// <summary>
    /// 所持しているユニットを取得
    /// </summary>
    /// <returns>ユニットリスト</returns>
    public List<int> FindUserUnitIds()
    {
        // Newest first; GetGachaUnit depends on this order.
        var sqlId = "SELECT unitId FROM UserUnit ORDER BY creationTime DESC";
        var query = new SQLiteQuery(DBManager.Instance.UserDb, sqlId);
        List<int> unitIds = new List<int>();
        while (query.Step()) { 
            int unitId = query.GetInteger("unitId");  
            unitIds.Add(unitId);
        } 
        query.Release ();

        return unitIds;
    }


    /// <summary>
    /// 所持しているユニットをレベルが高い順でソートして取得
    /// </summary>
    /// <returns>ユニットリスト</returns>
    public List<Entity.UserUnit> FindUserUnitsOrderByLevelDesc()
    {
        // The leader row is left out.
        var units = userUnitDao.Get(DBManager.Instance.UserDb, "SELECT * FROM UserUnit WHERE leader = 0 ORDER BY level DESC");
        return units;
    }

    public List<Entity.UserUnit> FindUserUnitsBySync(int sync)
    {
        // sync is 0 for rows waiting to be pushed and 1 after a successful push.
        var units = userUnitDao.Get(DBManager.Instance.UserDb, "SELECT * FROM UserUnit WHERE sync = " + sync);
        return units;
    }

    /// <summary>
    /// 所持しているユニットを取得
    /// </summary>
    /// <param name="level">レベル</param>
    /// <returns>ユニットリスト</returns>
    public List<Entity.UserUnit> FindUserUnitsByLevelOutLeader(int level)
    {
        // Leader excluded; AddTopLevelUserUnit reads one level group at a time through this.
        var units = userUnitDao.Get(DBManager.Instance.UserDb, "SELECT * FROM UserUnit WHERE level = " + level + " And leader = 0");
        return units;
    }


    /// <summary>
    /// 同じレベルでグループ化し、レベルが高い順に並び変えて取得
    /// </summary>
    /// <returns>レベルリスト</returns>
    public List<int> FindUserUnitsGroupByLevelOrderByLevelDesc()
    {
        // Distinct levels of all owned units, leader included, highest first; a level held only by
        // the leader later yields an empty group.
        var query = new SQLiteQuery(DBManager.Instance.UserDb, "SELECT level FROM UserUnit GROUP BY level ORDER BY level DESC");
        List<int> levels = new List<int>();
        while (query.Step()) { 
            int level = query.GetInteger("level");  
            levels.Add(level);
        } 
        query.Release ();
        return levels;
    }
    
    /// <summary>
    /// Builds unsaved UserUnit rows for every master unit flagged defaultParty, at level 1 with
    /// flags cleared; SyncUserUnits saves and pushes them.
    /// </summary>
    public List<Entity.UserUnit> CreateDefaultParty(){
        // デフォルトパーティユニットid固定
        var sqlId = "SELECT * FROM Unit WHERE defaultParty = 1";
        List<Entity.Unit> units = unitDao.Get(DBManager.Instance.MasterDb, CreateUnitQueryStatement(sqlId));
        var userUnits = new List<Entity.UserUnit>();
        // Every row takes this user's id, so the user must already exist.
        Entity.User user = UserManager.Instance.FindUser();

        for (int i = 0; i < units.Count; i++){
            Entity.UserUnit userUnit = new Entity.UserUnit();
            userUnit.unitId = units[i].unitId;
            userUnit.userId = user.userId;
            userUnit.userUnitName = units[i].unitTypeName;
            userUnit.leader = 0;
            userUnit.nurture = 0;
            userUnit.level = 1;
            userUnit.arousal = 0;
            userUnit.evolution = 0;
            userUnit.tacticLevel = 1;
            userUnit.exp = 0;
            userUnit.sync = 0;
            userUnit.party = 0;
            // Each row gets its own Now() reading, so creation times within one batch may differ
            // slightly.
            var now = GameUtils.Now();
            userUnit.creationTime = now;
            userUnit.updateTime = now;
            userUnits.Add(userUnit);
        }
        // The leader and nurture flags are set on random picks, which may or may not be the same
        // unit; an empty default set throws here. The others keep 0, which the leader = 0 queries read.
        userUnits[GameUtils.Rand.Next(0, userUnits.Count)].leader = 1;
        userUnits[GameUtils.Rand.Next(0, userUnits.Count)].nurture = 1;
        return userUnits;
    }

    /// <summary>
    /// ユーザが持っているユニットの中でレベルが最大のユニットIDを取得
    /// </summary>
    /// <returns>🌟🌟🌟 レアリティ normal以上</returns>
    public int FindTopLevelUserUnitId()
    {
        // Highest-level owned unit, with ties settled by SQLite's row order. When the table has no
        // rows, the preset 520 is returned unchanged.
        var query = new SQLiteQuery(DBManager.Instance.UserDb, "SELECT unitId FROM UserUnit ORDER BY level DESC limit 1");
        int unitid = 520;
        while (query.Step()) { 
            unitid = query.GetInteger("unitId");  
            break;
        } 
        query.Release ();
        return unitid;
    }
    
    /// <summary>
    /// When no leader row exists or its unitId is null, the highest-level unit is promoted and the
    /// leader is read again; the result is still null if that promotion matched no row.
    /// </summary>
    public Entity.UserUnit FindLeaderUserUnit(){
        var leaderUnit = userUnitDao.GetOne(DBManager.Instance.UserDb, "SELECT * FROM UserUnit WHERE Leader = 1");
        if(leaderUnit == null || leaderUnit.unitId == null){
            var unitid = FindTopLevelUserUnitId();
            UpdateLeaderUserUnit(unitid);
            leaderUnit = userUnitDao.GetOne(DBManager.Instance.UserDb, "SELECT * FROM UserUnit WHERE Leader = 1");
        }
        return leaderUnit;
    }
    
    /// <summary>
    /// リーダー変更時に保存
    /// </summary>
    public void UpdateLeaderUserUnit(int unitId)
    {
        // リーダー削除
        // 0に設定
        Entity.UserUnit old = new Entity.UserUnit ();
        // old serves as the match condition: rows whose leader is 1.
        old.leader = 1;

        Entity.UserUnit now = new Entity.UserUnit ();
        now.leader = 0;
        now.sync = 0;
        now.updateTime = GameUtils.Now();
        // The first pass resets the current leader to 0 and marks it unsynced; it runs before the
        // next pass so the new leader is not cleared as well.
        userUnitDao.Update (DBManager.Instance.UserDb, now, new QueryCondition<Entity.UserUnit>().WithEqualConditions(new List<Entity.UserUnit>{
                old
            }));
        
        // The second pass sets leader 1 and party 0 on the row with this unitId, so a unit
        // promoted to leader leaves the party.
        Entity.UserUnit userUnit = new Entity.UserUnit ();
        userUnit.unitId = unitId;
        
        Entity.UserUnit nextUserUnit = new Entity.UserUnit ();
        nextUserUnit.leader = 1;
        nextUserUnit.party = 0;
        nextUserUnit.sync = 0;
        nextUserUnit.updateTime = GameUtils.Now();
        userUnitDao.Update (DBManager.Instance.UserDb, nextUserUnit, new QueryCondition<Entity.UserUnit>().WithEqualConditions(new List<Entity.UserUnit>{
                userUnit
            }));
    }

    /// <summary>
    /// パーティ変更時に保存
    /// </summary>
    public void UpdatePartyUserUnit(List<int> unitIds)
    {
        // A null or empty list returns before anything is cleared, so the saved party stays as it
        // is.
        if(unitIds == null || unitIds.Count < 1){
            return;
        }
        
        // パーティ削除
        // 0に設定
        Entity.UserUnit old = new Entity.UserUnit ();
        old.party = 1;

        Entity.UserUnit now = new Entity.UserUnit ();
        now.party = 0;
        now.updateTime = GameUtils.Now();
        // Clears party on every row currently in the party before the new ids are set one by one;
        // these party updates leave sync untouched.
        userUnitDao.Update (DBManager.Instance.UserDb, now, new QueryCondition<Entity.UserUnit>().WithEqualConditions(new List<Entity.UserUnit>{
                old
            }));
        
        // パーティ追加は別で実施
        foreach(int unitId in unitIds){
            // 再設定が直接SQLしかないので、仕方ない
            Entity.UserUnit userUnit = new Entity.UserUnit ();
            userUnit.unitId = unitId;
            
            Entity.UserUnit nextUserUnit = new Entity.UserUnit ();
            nextUserUnit.party = 1;
            nextUserUnit.updateTime = GameUtils.Now();
            // One update per id; ids the player does not own match no row and add nothing.
            userUnitDao.Update (DBManager.Instance.UserDb, nextUserUnit, new QueryCondition<Entity.UserUnit>().WithEqualConditions(new List<Entity.UserUnit>{
                    userUnit
                }));
        }
    }
    
    /// <summary>
    /// ユニット育成変更時に保存
    /// </summary>
    public void ChangeNurtureUserUnit(int unitId)
    {
        // 育成中のキャラクタ削除
        // 0に設定
        Entity.UserUnit old = new Entity.UserUnit ();
        old.nurture = 1;

        Entity.UserUnit now = new Entity.UserUnit ();
        now.nurture = 0;
        now.sync = 0;
        now.updateTime = GameUtils.Now();
        // As with the leader, the old nurture unit is cleared first so only the new one keeps
        // nurture 1 afterwards; if unitId is not owned, no row keeps the flag.
        userUnitDao.Update (DBManager.Instance.UserDb, now, new QueryCondition<Entity.UserUnit>().WithEqualConditions(new List<Entity.UserUnit>{
                old
            }));
        
        // 育成中のキャラクタ追加
        Entity.UserUnit userUnit = new Entity.UserUnit ();
        userUnit.unitId = unitId;
        
        Entity.UserUnit nextUserUnit = new Entity.UserUnit ();
        nextUserUnit.nurture = 1;
        nextUserUnit.sync = 0;
        nextUserUnit.updateTime = GameUtils.Now();
        userUnitDao.Update (DBManager.Instance.UserDb, nextUserUnit, new QueryCondition<Entity.UserUnit>().WithEqualConditions(new List<Entity.UserUnit>{
                userUnit
            }));
        
    }
    
    /// <summary>
    /// ユーザユニットの更新
    /// </summary>
    /// <param name="userUnit"></param>
    public void UpdateNurtureUserUnit(Entity.UserUnit userUnit)
    {
        // The condition pairs nurture = 1 with the unit's id, so the update only lands when this
        // unit is the current nurture unit; otherwise nothing is written.
        Entity.UserUnit userUnitCondition = new Entity.UserUnit ();
        userUnitCondition.nurture = 1;
        userUnitCondition.unitId = userUnit.unitId;
        // updateTime and sync are written into the caller's object, so it leaves marked unsynced.
        userUnit.updateTime = GameUtils.Now();
        userUnit.sync = 0;
        userUnitDao.Update (DBManager.Instance.UserDb, userUnit, new QueryCondition<Entity.UserUnit>().WithEqualConditions(new List<Entity.UserUnit>{
                userUnitCondition
            }));
    }
    
    /// <summary>
    /// ユーザユニットの更新
    /// </summary>
    /// <param name="inputData"></param>
    /// <param name="condition"></param>
    public void UpdateUserUnit(Entity.UserUnit inputData, Entity.UserUnit condition)
    {
        // Writes inputData onto the rows matched by condition through QueryCondition's equality
        // conditions.
        userUnitDao.Update (DBManager.Instance.UserDb, inputData, new QueryCondition<Entity.UserUnit>().WithEqualConditions(new List<Entity.UserUnit>{
                condition
            }));
    }
    
    /// <summary>
    /// ユーザユニットの作成
    /// </summary>
    /// <param name="unitId"></param>
    public bool CreateUserUnit(int unitId)
    {
        // Refuses duplicates: returns false without writing when the unit is already owned.
        var data = FindUserUnitByUnitId(unitId);
        if (data != null) {
            return false;
        }
        Entity.UserUnit td = new Entity.UserUnit();
        td.unitId = unitId;
        Entity.Unit tdData = FindUnit(unitId);
        Entity.User user = UserManager.Instance.FindUser();
        td.userId = user.userId;
        // The display name starts as the master unit type name.
        td.userUnitName = tdData.unitTypeName;
        td.leader = 0;
        td.level = 1;
        td.nurture = 0;
        td.arousal = 0;
        td.evolution = 0;
        td.exp = 0;
        td.sync = 0;
        td.party = 0;
        td.tacticLevel = 1;
        var date = GameUtils.Now();
        td.creationTime = date;
        td.updateTime = date;
        // Saves locally and starts the push; true only means the row was created.
        SyncSaveUserUnit(td);
        return true;
    }

    public void SyncSaveUserUnits(List<Entity.UserUnit> userUnits)
    {
        // Marks every unit unsynced and saves each, then pushes the whole list in one request.
        foreach (var userUnit in userUnits)
        {
            userUnit.sync = 0;
            userUnitDao.Put(DBManager.Instance.UserDb, userUnit);
        }

        StartCoroutine(UnitManager.Instance.PushUserUnits(userUnits));
    }

    public List<Model.Unit> CreateModelPartyUserUnits(List<Entity.UserUnit> userPartyUnits)
    {
        var result = new List<Model.Unit>();
        foreach (var userPartyUnit in userPartyUnits)
        {
            var tdsd = new Model.Unit(userPartyUnit);
            // One Model.Unit per entity, in the same order.
            result.Add(new Model.Unit(userPartyUnit));
        }
        return result;
    }

    // リーダーが含まれるように取得
    public List<Entity.UserUnit> FindRandomPartyUserUnits(){
        var partyUnits = new List<Entity.UserUnit>();
        // Party size is min(5, owned units): the leader takes one slot and the rest are random.
        // With one owned unit topNum becomes 0, and AddRandomUserUnits stops after meeting only
        // the leader.
        int num = SingletonMonoBehaviourFast<UnitManager>.Instance.CountUserUnit();
        int topNum = 5;
        if(num < 5){
            topNum = num;
        }
        
        // リーダーを設定
        var leaderUnit = FindLeaderUserUnit();
        partyUnits.Add(leaderUnit);
        topNum -= 1;
        // 残りをランダムに取得
        AddRandomUserUnits(topNum, ref partyUnits);
        
        return partyUnits;
    }

    // 登録されているパーティを取得
    public List<Entity.UserUnit> FindPartyUserUnits(){
        // Rows flagged party or leader, in database order; the leader is not placed first.
        return FindUserUnitByPartyOrLeader();
    }

    /// <summary>
    /// Ascending Comparison for List.Sort: levels 10 and 3 give 7, placing the level-3 unit first.
    /// Both levels must have values.
    /// </summary>
    public static int CompareByLevel(Entity.UserUnit a, Entity.UserUnit b)
    {
        return a.level.Value - b.level.Value;
    }
    
    /// <summary>
    /// パーティに属するレベルの高いユニットを取得
    /// </summary>
    /// <param name="num">何体取るか</param>
    /// <returns>ユニットリスト</returns>
    public List<Entity.UserUnit> AddTopLevelUserUnit(int num)
    {
        // Walks level groups from highest down, shuffles each group and adds units not already
        // present; counter tracks additions across all groups.
        List<Entity.UserUnit> partyUnits = new List<Entity.UserUnit>();
        // 現在のレベルの中で持っているユニットを取得し繰り返し
        var levels = FindUserUnitsGroupByLevelOrderByLevelDesc();
        int counter = 0;
        foreach (var level in levels) {
            // 持っていない場合おわり
            var lvUnits = FindUserUnitsByLevelOutLeader(level);
            if (lvUnits.Count == 0) {
                continue;
            }

            // ソートしたUnitの中からランダムに取得
            if (lvUnits.Count > 1)
            {
                // Each pass swaps a random slot with slot 0, so units tied on a level come out in
                // random order; three units get three random swaps with the first element.
                for (var i = 0; i < lvUnits.Count; i++)
                {
                    var pos = GameUtils.Rand.Next(0, lvUnits.Count);
                    var tmp = lvUnits[pos];
                    lvUnits[pos] = lvUnits[0];
                    lvUnits[0] = tmp;
                }
            }
            foreach (var lvUnit in lvUnits)
            {
                if (lvUnit.leader.Equals(1))
                {
                    continue;
                }
                // isContain is true when no unit in the list shares this unitId. The XOR keeps a
                // null id apart from 0: GetValueOrDefault makes both 0, but HasValue differs, so
                // they count as different.
                bool isContain = partyUnits.All(u => {
                    return u.unitId.GetValueOrDefault() != lvUnit.unitId.GetValueOrDefault() || u.unitId.HasValue ^ lvUnit.unitId.HasValue;
                });
                
                if (isContain)
                {
                    partyUnits.Add(lvUnit);
                    counter++;
                }
                // break leaves only this level's loop; the outer loop still moves on to the next
                // level.
                if (counter >= num)
                {
                    break;
                }
            }      
        }
                
        return partyUnits;
    }

    /// <summary>
    /// パーティに属するレベルの高いユニットを取得
    /// </summary>
    /// <param name="num">何体取るか</param>
    /// <param name="partyUnits">ユニットリスト</param>
    public void AddTopLevelUserUnit(int num, ref List<Entity.UserUnit> partyUnits)
    {
        // 現在のレベルの中で持っているユニットを取得し繰り返し
        var levels = FindUserUnitsGroupByLevelOrderByLevelDesc();
        int counter = 0;
        foreach (var level in levels) {
            // 持っていない場合おわり
            var lvUnits = FindUserUnitsByLevelOutLeader(level);
            if (lvUnits.Count == 0) {
                continue;
            }

            // ソートしたUnitの中からランダムに取得
            if (lvUnits.Count > 1)
            {
                for (var i = 0; i < lvUnits.Count; i++)
                {
                    var pos = GameUtils.Rand.Next(0, lvUnits.Count);
                    var tmp = lvUnits[pos];
                    lvUnits[pos] = lvUnits[0];
                    lvUnits[0] = tmp;
                }
            }
            foreach (var lvUnit in lvUnits)
            {
                if (lvUnit.leader.Equals(1))
                {
                    continue;
                }
                bool isContain = partyUnits.All(u => {
                    return u.unitId.GetValueOrDefault() !=  lvUnit.unitId.GetValueOrDefault() || u.unitId.HasValue ^ lvUnit.unitId.HasValue;
                });
                
                if (isContain)
                {
                    partyUnits.Add(lvUnit);
                    counter++;
                }
                if (counter >= num)
                {
                    break;
                }
            }      
        }
    }
    
    /// <summary>
    /// 重複を防止するユニット
    /// </summary>
    /// <param name="partyUnits"></param>
    /// <param name="userUnit"></param>
    /// <returns></returns>
    public bool FindSameUserUnit(ref List<Entity.UserUnit> partyUnits, Entity.UserUnit userUnit)
    {
        // True when any list member has the same unitId, with null matching only null.
        foreach (var v in partyUnits)
        {
            if (v.unitId.GetValueOrDefault() == userUnit.unitId.GetValueOrDefault() && v.unitId.HasValue == userUnit.unitId.HasValue)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// パーティユニットの数を数える
    /// </summary>
    /// <returns>パーティユニット数</returns>
    public int CountPartyUnits()
    {
        // Counts every owned row, party or not; SyncUserUnits reads 0 as a first launch.
        int num = userUnitDao.Count(DBManager.Instance.UserDb);
        return num;
    }

    /// <summary>
    /// ランダムで取得した数繰り返す。事前にリーダー指定後に実施
    /// </summary>
    /// <param name="num">何体取るか</param>
    /// <returns>ユニットリスト</returns>
    public List<Entity.UserUnit> AddRandomUserUnits(int num)
    {
        // Shuffles all owned units and takes them in that order, skipping duplicate ids, until num
        // were added or the list holds as many entries as there are owned units.
        List<Entity.UserUnit> partyUnits = new List<Entity.UserUnit>();
        var userUnits = FindUserUnits();

        for (int i = 0; i < userUnits.Count; i++)
        {
            var pos = GameUtils.Rand.Next(0, userUnits.Count);
            var tmp = userUnits[pos];
            userUnits[pos] = userUnits[0];
            userUnits[0] = tmp;
        }
        int counter = 0;
        for (int i = 0; i < userUnits.Count; i++)
        {
            bool isContain = partyUnits.All(u => {
                return u.unitId.GetValueOrDefault() != userUnits[i].unitId.GetValueOrDefault() || u.unitId.HasValue ^ userUnits[i].unitId.HasValue;
            });
            
            if (isContain)
            {
                partyUnits.Add(userUnits[i]);
                counter++;
            }
            // Checked after each add, so even with num 0 the first shuffled unit is taken, because
            // the fresh list holds nothing to match it against.
            if (userUnits.Count <= partyUnits.Count || counter >= num)
            {
                break;
            }
        }

        return partyUnits;
    }

    /// <summary>
    /// ランダムで引数で指定している追加済みのdbユニットと更新されたユニットデータで更新
    /// </summary>
    /// <param name="num">何体取るか</param>
    /// <param name="uus">ユニットリスト</param>
    public void AddRandomUserUnits(int num, ref List<Entity.UserUnit> uus)
    {
        // The leader is not filtered by this query; the duplicate check against uus keeps it out
        // when the caller already added it.
        var userUnits = FindUserUnits();

        for (int i = 0; i < userUnits.Count; i++)
        {
            var pos = GameUtils.Rand.Next(0, userUnits.Count);
            var tmp = userUnits[pos];
            userUnits[pos] = userUnits[0];
            userUnits[0] = tmp;
        }
        int counter = 0;
        for (int i = 0; i < userUnits.Count; i++)
        {
            bool isContain = uus.All(u => {
                return u.unitId.GetValueOrDefault() != userUnits[i].unitId.GetValueOrDefault() || u.unitId.HasValue ^ userUnits[i].unitId.HasValue;
            });
            
            if (isContain)
            {
                uus.Add(userUnits[i]);
                counter++;
            }
            // Stops once uus holds as many entries as there are owned units, or after num
            // additions.
            if (userUnits.Count <= uus.Count || counter >= num)
            {
                break;
            }
        }
    }
    
    /// <summary>
    /// ユーザユニット数を数える
    /// </summary>
    /// <returns>ユーザユニット数</returns>
    public int CountUserUnit()
    {
        // Same count as CountPartyUnits: every owned row.
        return userUnitDao.Count(DBManager.Instance.UserDb);
    }

    /// <summary>
    /// 育成中のユーザユニットを取得する
    /// </summary>
    /// <returns>育成中のユーザユニット</returns>
    public Entity.UserUnit FindNurtureUserUnit()
    {
        // LIMIT 1 picks one row if several carry nurture 1.
        var nurtureUnit = userUnitDao.GetOne(DBManager.Instance.UserDb, "SELECT * FROM UserUnit WHERE nurture = 1 LIMIT 1");
        return nurtureUnit;
    }
    
    /// <summary>
    /// ユニットIDを指定して、ユーザユニットを取得
    /// </summary>
    /// <returns>ユーザユニット</returns>
    public Entity.UserUnit FindUserUnitByUnitId(int unitId)
    {
        // Owned-unit lookup by master id; CreateUserUnit treats a non-null result as already
        // owned.
        string sql = "SELECT * FROM UserUnit WHERE unitId = " + unitId;
        Entity.UserUnit userUnit = userUnitDao.GetOne(DBManager.Instance.UserDb, sql);
        return userUnit;
    }
    
    /// <summary>
    /// パーティまたはリーダーのユーザユニットを取得
    /// </summary>
    /// <returns>ユーザユニット</returns>
    public List<Entity.UserUnit> FindUserUnitByPartyOrLeader()
    {
        string sql = "SELECT * FROM UserUnit WHERE party = 1 OR leader = 1";
        List<Entity.UserUnit> units = userUnitDao.Get(DBManager.Instance.UserDb, sql);
        return units;
    }

    /// <summary>
    /// ユニットIDを指定して、ユーザユニットを取得
    /// </summary>
    /// <returns>ユーザユニット</returns>
    public List<Entity.UserUnit> FindUserUnitByUnitIds(List<int> unitIds)
    {
        // Ids become a comma list inside IN, so [1, 4] gives IN (1,4).
        var result = string.Join(",",
            unitIds.ConvertAll<string> ((int value) => {
                return value.ToString(); }).ToArray());
        string sql = "SELECT * FROM UserUnit WHERE unitId IN (" + result + ")";
        List<Entity.UserUnit> units = userUnitDao.Get(DBManager.Instance.UserDb, sql);
        return units;
    }
    
    /// <summary>
    /// Unit数
    /// </summary>
    /// <returns>UserUnitのlevel</returns>
    public int SumPartyUnitsLevel()
    {
        // Sums the levels of every owned unit, not only party members.
        var query = new SQLiteQuery(DBManager.Instance.UserDb, "SELECT SUM(level) AS level From UserUnit");
        int level = 0;
        while (query.Step()) { 
            level = query.GetInteger("level");  
            break;
        } 
        query.Release ();
        return level;
    }
    
    /// <summary>
    /// ユニットを作成する(アリーナ、クエスト、ガチャなど)
    /// </summary>
    public Model.Unit CreateModelUnit(int unitId, int level)
    {
        // Turn 0 and no leader flag.
        return CreateModelUnit(unitId, level, 0, false);
    }

    /// <summary>
    /// ユニットを作成する(アリーナ、クエスト、ガチャなど)
    /// </summary>
    public Model.Unit CreateModelUnit(int unitId, int level, int turn, bool leader)
    {
        var sqlId = "SELECT * FROM Unit WHERE unitId = " + unitId;
        // The level is used as given; CreateModelEnemyUnit is the variant that scales it.
        Entity.Unit unitEntity = unitDao.GetOne(DBManager.Instance.MasterDb, CreateUnitQueryStatement(sqlId));
        var modelUnit = new Model.Unit(unitEntity, level, turn, leader);
        return modelUnit;
    }

    public Model.Unit CreateModelEnemyUnit(int unitId, int level, int turn, bool leader, bool isAdvent){
        var sqlId = "SELECT * FROM Unit WHERE unitId = " + unitId;
        Entity.Unit unitEntity = unitDao.GetOne(DBManager.Instance.MasterDb, CreateUnitQueryStatement(sqlId));
        // The quest level is scaled by the unit's rarity and the advent flag, and the tactic level
        // comes from the quest level, so two enemies at one quest level but of different rarity
        // can end at different levels.
        int unitLevel = GameUtils.CalcQuestUnitLevel(level, unitEntity.unitRarityId.Value, isAdvent);
        var modelUnit = new Model.Unit(unitEntity, unitLevel, turn, leader);
        modelUnit.TacticLevel = GameUtils.CalcQuestTacticLevel(level);
        return modelUnit;
    }

    /// <summary>
    /// factory:Tacticを作成するためのSQL
    /// </summary>
    /// <param name="tacticTypeId"></param>
    /// <returns></returns>
    public string GetTacticQueryStatement(int? tacticTypeId)
    {
        // Joins one tactic type with its rarity, attack type, type name and attribution; a type
        // missing any of these rows yields an empty result. tacticTypeId is appended as text
        // inside the subquery.
        var sql = string.Empty;
        sql += "SELECT ";
        sql += "Tactic.tacticTypeId AS tacticTypeId, ";
        sql += "Tactic.tacticRarityId AS tacticRarityId, ";
        sql += "TacticAttackType.tacticAttackTypeId AS tacticAttackTypeId,   ";
        sql += "TacticAttackType.tacticAttackTypeName AS tacticAttackTypeName,  ";
        sql += "TacticAttackType.tacticAttackTypeEffect AS tacticAttackTypeEffect,  ";
        sql += "TacticRarity.strengtheningBound AS strengtheningBound,  ";
        sql += "TacticRarity.tacticRarityName AS tacticRarityName,  ";
        sql += "TacticType.tacticTypeName AS tacticTypeName,  ";
        sql += "TacticType.attributionId AS attributionId,  ";
        sql += "Attribution.attributionName AS attributionName  ";
        sql += "FROM ";
        sql += "(SELECT * FROM Tactic WHERE tacticTypeId = ";
        sql += tacticTypeId;
        sql += ")  AS Tactic, ";
        sql += "TacticAttackType, TacticRarity, TacticType, Attribution ";
        sql += "WHERE  ";
        sql += "Tactic.tacticTypeId = TacticType.tacticTypeId ";
        sql += "AND ";
        sql += "Tactic.tacticRarityId = TacticRarity.tacticRarityId ";
        sql += "AND ";
        sql += "TacticType.tacticAttackTypeId = TacticAttackType.tacticAttackTypeId ";
        sql += "AND ";
        sql += "Attribution.attributionId = TacticType.attributionId ";
        return sql;
    }
    
    /// <summary>
    /// Wraps any Unit SELECT as subquery A and joins it with unit type data (arm type, attribution,
    /// growth, tactic), rarity and arm. The inner query must expose unitTypeId, unitRarityId and
    /// armId for the joins, plus unitId, evolution, hp, attack, questSortOrder, adventSortOrder,
    /// boss and defaultParty for the outer list; a unit missing any joined row drops out.
    /// </summary>
    public string CreateUnitQueryStatement(string unitQueryStatement)
    {
        var sql = string.Empty;
        sql += "SELECT ";
        sql += "unitId, ";
        sql += "B.unitTypeName AS unitTypeName, ";
        sql += "B.unitTypeId AS unitTypeId, ";
        sql += "B.description AS description, ";
        sql += "E.armId AS armId, ";
        sql += "E.armRange AS armRange, ";
        sql += "B.armTypeId AS armTypeId, ";
        sql += "B.armTypeName AS armTypeName, ";
        sql += "B.attributionId AS attributionId, ";
        sql += "B.attributionName AS attributionName, ";
        sql += "B.growthTypeId AS growthTypeId, ";
        sql += "B.growthTypeName AS growthTypeName, ";
        sql += "B.growthCorrectionBound AS growthCorrectionBound, ";
        sql += "B.tacticTypeId AS tacticTypeId, ";
        sql += "B.tacticAttackTypeId AS tacticAttackTypeId,  ";
        sql += "B.tacticAttackTypeName AS tacticAttackTypeName, ";
        sql += "B.tacticAttackTypeEffect AS tacticAttackTypeEffect, ";
        sql += "B.tacticBaseNum AS tacticBaseNum,  ";
        sql += "B.tacticBasePoint AS tacticBasePoint, ";
        sql += "B.tacticTargetStatus AS tacticTargetStatus, ";
        sql += "B.tacticEffectiveNum AS tacticEffectiveNum, ";
        sql += "B.tacticOffsetDirection AS tacticOffsetDirection, ";
        sql += "B.tacticRange AS tacticRange, ";
        sql += "B.tacticTypeName AS tacticTypeName,  ";
        sql += "B.tacticAttributionId AS tacticAttributionId,  ";
        sql += "B.tacticAttributionName AS tacticAttributionName, ";
        sql += "evolution, ";
        sql += "C.unitRarityId AS unitRarityId, ";
        sql += "C.unitRarityName AS unitRarityName, ";
        sql += "C.levelBound AS levelBound, ";
        sql += "C.arousalBound AS arousalBound, ";
        sql += "C.accessoryEquipmentBound AS accessoryEquipmentBound, ";
        sql += "C.star AS star, ";
        sql += "hp, ";
        sql += "attack, ";
        sql += "questSortOrder, ";
        sql += "adventSortOrder, ";
        sql += "boss, ";
        sql += "defaultParty ";
        sql += "FROM ";
        sql += "(";
        sql += unitQueryStatement;
        sql += ")  AS A, ";
        sql += "(SELECT ";
        sql += "H.armTypeId, ";
        sql += "H.armTypeName, ";
        sql += "F.attributionId, ";
        sql += "F.attributionName, ";
        sql += "G.growthTypeId, ";
        sql += "G.growthTypeName, ";
        sql += "G.growthCorrectionBound, ";
        sql += "D.unitTypeId, ";
        sql += "D.unitTypeName, ";
        sql += "D.tacticTypeId, ";
        sql += "D.description, ";
        sql += "Z.tacticAttackTypeId,  ";
        sql += "Z.tacticAttackTypeName,  ";
        sql += "Z.tacticAttackTypeEffect,  ";
        sql += "Z.tacticBaseNum,  ";
        sql += "Z.tacticBasePoint,  ";
        sql += "Z.tacticTargetStatus,  ";
        sql += "Z.tacticEffectiveNum,  ";
        sql += "Z.tacticOffsetDirection,  ";
        sql += "Z.tacticRange,  ";
        sql += "Z.tacticTypeName,  ";
        // The tactic's attribution is aliased so it does not clash with the unit type's own
        // attributionId taken from F.
        sql += "Z.attributionId AS tacticAttributionId,  ";
        sql += "Z.attributionName AS tacticAttributionName ";
        sql += "FROM ";
        sql += "UnitType AS D, ";
        sql += "ArmType AS H, ";
        sql += "Attribution AS F, ";
        sql += "GrowthType AS G ,";
        sql += "(SELECT  ";
        sql += " tacticTypeId,  ";
        sql += " TacticAttackType.tacticAttackTypeId,  ";
        sql += " TacticAttackType.tacticAttackTypeName,  ";
        sql += " TacticAttackType.tacticAttackTypeEffect,  ";
        sql += " TacticAttackType.tacticEffectiveNum,  ";
        sql += " TacticAttackType.tacticBaseNum,  ";
        sql += " TacticAttackType.tacticBasePoint,  ";
        sql += " TacticAttackType.tacticTargetStatus,  ";
        sql += " TacticAttackType.tacticOffsetDirection,  ";
        sql += " TacticAttackType.tacticRange,  ";
        sql += " TacticType.tacticTypeName,  ";
        sql += " TacticType.attributionId,  ";
        sql += " Attribution.attributionName  ";
        sql += " FROM  ";
        sql += " TacticAttackType, TacticType, Attribution ";
        sql += " WHERE  ";
        sql += " TacticType.tacticAttackTypeId = TacticAttackType.tacticAttackTypeId ";
        sql += " AND ";
        sql += " Attribution.attributionId = TacticType.attributionId) AS Z ";
        sql += "WHERE ";
        sql += "D.armTypeId = H.armTypeId ";
        sql += "AND ";
        sql += "D.attributionId = F.attributionId ";
        sql += "AND ";
        sql += "D.growthTypeId = G.growthTypeId ";
        sql += "AND ";
        sql += "D.tacticTypeId = Z.tacticTypeId) AS B, ";
        sql += "UnitRarity AS C, ";
        sql += "Arm AS E ";
        sql += "WHERE ";
        sql += "A.unitTypeId = B.unitTypeId ";
        sql += "AND ";
        sql += "A.unitRarityId = C.unitRarityId ";
        sql += "AND ";
        sql += "A.armId = E.armId ";
        // Logs the full statement on every call, so each unit lookup prints it.
        Debug.Log(sql);
        return sql;
    }
    
    /// <summary>
    /// BattleUnitを作成
    /// </summary>
    /// <returns>BattleUnit</returns>
    public GameObject CreateBattleUnit(GameObject parent, Model.Unit unit, string battleUnitId, BattleUnit.BattleUnitType unitType, string unitPrefabPath, string canvasName, float defRange = 106f, bool layer = false, string prefabPath = null)
    {
        // Instantiates the prefab under parent; the (Clone) suffix is stripped so the object keeps
        // the prefab's name.
        GameObject battleUnit = GameObjectUtility.AddChild(parent, unitPrefabPath, true);
        GameObject unitBase = GameObjectUtility.FindChild("UnitBase", battleUnit);
        battleUnit.name = battleUnit.name.Replace("(Clone)", string.Empty);
        // HP関連をBattleで独自作成する。必要になったので。
        GameObject subCanvas = DrawUpStatusCanvas(unitBase, canvasName);

        GameObject textGO = GameObjectUtility.FindChild("Turn", subCanvas);
        // Shows the unit's turn when the canvas has a Turn child; without one the text step is
        // skipped.
        if (textGO != null) {
            textGO.GetComponent<Text> ().text = unit.Turn.ToString();
        }

        GameObject rangeGO = GameObjectUtility.FindChild("AttackRange", battleUnit);
        // Markers are laid out from the arm's range string, spaced by defRange; see
        // GetAttackRangePositions.
        DrawUpRanges(rangeGO, unit.Arm.ArmRange, unitType, defRange, prefabPath);

        //画像を変更
        GameObject colorMark = GameObjectUtility.FindChild("AtrMark", unitBase);
        // Loads the attribute mark from Resources/Sprites/attr_<id>, with the sprite inside named
        // the same.
        string file = "attr_" + unit.AttributionId.ToString();
        ChangeSprite(colorMark, "Sprites/" + file, file);
        
        // BattleUnitコンポーネント
        BattleUnit battleUnitComponent = battleUnit.GetComponent<BattleUnit> ();
        battleUnitComponent.BattleUnitId = battleUnitId;
        battleUnitComponent.Unit = unit;
        // Hp is set after Unit, so the component given to CalcBattleHp already carries the model.
        battleUnitComponent.Hp = GameUtils.CalcBattleHp (battleUnitComponent);
        battleUnitComponent.UType = unitType;
        battleUnitComponent.Turn = unit.Turn;

        // 両方の場合は特殊対応
        // 簡易HP表示非表示 GUIを自由に表示できるようにするため
        // 戦闘中以外で呼ばれた時点で
        if(layer == true){
            // For use outside battle: the status canvas is hidden, and the range markers and unit
            // base move to the UI sorting layer, markers at order 0.
            subCanvas.SetActive(false);
            List<GameObject> rangeChildGOs = GameObjectUtility.FindChildren(rangeGO);
            foreach(GameObject rangeChildGO in rangeChildGOs){
                rangeChildGO.GetComponent<Canvas>().sortingLayerName = "UI";
                rangeChildGO.GetComponent<Canvas>().sortingOrder = 0;
            }
            unitBase.GetComponent<Canvas>().sortingLayerName = "UI";
        }
        return battleUnit;
    }

    /// <summary>
    /// レベルの最大値を計算
    /// </summary>
    /// <param name="arousal">覚醒値</param>
    /// <param name="levelBound">レベルの上限値</param>
    /// <returns>レベルの最大値</returns>
    public int CalcLevelBound(int arousal, int levelBound)
    {
        // Each arousal step raises the cap by 5: levelBound 40 with arousal 2 gives 50.
        return levelBound + arousal * 5;
    }

    /// <summary>
    /// 現在のレベルが最大値か
    /// </summary>
    /// <param name="unit">ユニット</param>
    /// <returns>レベルの最大値か</returns>
    public bool IsMaxLevel(Entity.UserUnit userUnit)
    {

        var unit = UnitManager.Instance.FindUnit(userUnit.unitId.Value);
        int curLevelBound = CalcLevelBound(userUnit.arousal.Value, unit.levelBound.Value);

        // Max when the level is at or above the cap; a null level counts as not max. arousal and
        // levelBound must have values.
        return userUnit.level.HasValue && !(userUnit.level.Value < curLevelBound);
    }

    /// <summary>
    /// 現在の覚醒が最大値か
    /// </summary>
    /// <param name="unit">ユニット</param>
    /// <returns>覚醒の最大値か</returns>
    public bool IsMaxArousal(Entity.UserUnit userUnit)
    {

        var unit = UnitManager.Instance.FindUnit(userUnit.unitId.Value);

        // True only when both values exist and arousal has reached the master arousalBound; a
        // missing bound never counts as max.
        return userUnit.arousal.HasValue && unit.arousalBound.HasValue && (userUnit.arousal.Value >= unit.arousalBound.Value) ? true : false;
    }

    /// <summary>
    /// 現在の戦術Lvが最大値か
    /// </summary>
    /// <param name="unit">ユニット</param>
    /// <returns>覚醒の最大値か</returns>
    public bool IsMaxTacticLevel(Entity.UserUnit userUnit)
    {
        // Max when tacticLevel reaches the rarity-based cap from GameUtils; a null tactic level
        // counts as not max.
        return userUnit.tacticLevel.HasValue && !(userUnit.tacticLevel.Value < GetMaxTacticLevel(userUnit));
    }
    
    /// <summary>
    /// 最大戦術Lvを取得
    /// </summary>
    /// <param name="unit">ユニット</param>
    /// <returns>最大レベル</returns>
    public int  GetMaxTacticLevel(Entity.UserUnit userUnit)
    {

        var unit = UnitManager.Instance.FindUnit(userUnit.unitId.Value);

        return GameUtils.GetMaxTacticLevel(unit.unitRarityId.Value);
    }

    /// <summary>
    /// 収穫、採集の最大値の計算て取得
    /// </summary>
    /// <param name="unit">ユニット</param>
    /// <returns>レベルの最大値か</returns>
    public bool CheckHarvestAndCollectingLevelMax(Entity.UserUnit userUnit)
    {

        var unit = UnitManager.Instance.FindUnit(userUnit.unitId.Value);
        int curLevelBound = CalcLevelBound(userUnit.arousal.Value, unit.levelBound.Value);

        // Same rule as IsMaxLevel: the arousal-adjusted level cap.
        return userUnit.level.HasValue && !(userUnit.level.Value < curLevelBound);
    }

    /// <summary>
    /// 次レベルに必要な経験値を取得
    /// </summary>
    /// <param name="level">レベル</param>
    /// <param name="rarity">レア度</param>
    /// <returns>次レベルに必要な経験値</returns>
    public int GetRequiredUnitExpToTheNextLevel(int level, int rarity)
    {
        // Writes the shared fields: base is 10 + 20 per rarity and the extra step is half of it,
        // so every 10 levels adds one more step per level.
        baseUnitExp = 10 + rarity * 20;
        additionalUnitExp = baseUnitExp/2;
        int exp = baseUnitExp;
        // Rarity 2 gives base 50 and step 25. Level 1 returns 50. Level 12 adds 50 nine times for
        // i 1 to 9 and 75 for i 10 and 11, so 50 + 450 + 150 = 650.
        for(int i = 1;i < level; i++){
            int num = i / 10;
            var addExp = baseUnitExp + num * additionalUnitExp;
            exp += addExp;
        }
        return exp;
    }

    /// <summary>
    /// 次の戦術レベルに必要なメダル数を取得
    /// </summary>
    /// <param name="level">戦術レベル</param>
    /// <returns>次レベルに必要な経験値</returns>
    public int GetRequiredMedalToTheNextTacticLevel(int level)
    {
        // 次のレベルに必要なメダルを指定
        return 120 * level;
    }
    
    /// <summary>
    /// 覚醒に必要なメダル数を取得
    /// </summary>
    /// <param name="rarity">レア度</param>
    /// <returns>次レベルに必要な経験値</returns>
    public int GetRequiredMedalToArousal(int rarity)
    {
        // レア度掛ける100の消費
        return rarity * 100;
    }
    
    /// <summary>
    /// レベルを上げる
    /// </summary>
    /// <param name="user">ユーザ</param>
    /// <param name="userUnit">ユーザユニット</param>
    public bool LevelUpUnit(ref Entity.User user, ref Entity.UserUnit userUnit)
    {
        // レベルが最大値であるか
        if (IsMaxLevel(userUnit))
        {
            // Nothing is charged when the unit is already at its cap.
            return false;
        }
        
        // Gold pays for missing experience one for one: with 50 needed and 30 held, insufG is 20.
        // If gold covers it, gold drops by 20; otherwise the shortfall is bought with ruby below.
        var unit = UnitManager.Instance.FindUnit(userUnit.unitId.Value);
        // 必要EXPの計算
        var nextLvExp = UnitManager.Instance.GetRequiredUnitExpToTheNextLevel(userUnit.level.Value, unit.unitRarityId.Value);
        // 超過した経験値を計算
        int? insufG = (userUnit.exp.HasValue ? Mathf.Max(0, nextLvExp - userUnit.exp.Value) : (int?)null);

        // GOLDが足りているか
        if (user.gold.HasValue && insufG.HasValue && (user.gold.Value < insufG.Value))
        {
            // RUBYで不足分を返還
            int? insufR = (insufG.HasValue && user.gold.HasValue ? insufG.Value - user.gold.Value : (int?)null);
            // The shortfall becomes a ruby count; the gold those rubies are worth, minus the
            // shortfall, is kept as the new gold, so the old gold is spent in full. Free ruby is
            // charged first.
            int totalR = GameUtils.ExchangeGoldToRuby (insufR.Value);
            user.gold = (insufR.HasValue ? GameUtils.ExchangeRubyToGold(totalR) - insufR.Value : (int?)null);

            // RUBYが足りているか
            if (user.ruby.HasValue && (user.ruby.Value < totalR))
            {
                // 有償RUBYも使う
                totalR -= user.ruby.Value;
                // Free ruby is emptied and the remainder of the ruby cost comes from
                // purchasedRuby.
                user.ruby = 0;
                user.purchasedRuby = (user.purchasedRuby.HasValue ? user.purchasedRuby.Value - totalR : (int?)null);
            } else
            {
                user.ruby = (user.ruby.HasValue ? user.ruby.Value - totalR : (int?)null);
            }
        } else
        {
            user.gold = (user.gold.HasValue && insufG.HasValue ? user.gold.Value - insufG.Value : (int?)null);
        }

        // 要求経験値を取得
        userUnit.level = (userUnit.level.HasValue ? userUnit.level.Value + 1 : (int?)null);
        // The level's requirement is subtracted and the remainder floored at 0, so experience
        // short of it is not carried as debt: with 30 held and 50 needed, exp becomes 0.
        userUnit.exp = (userUnit.exp.HasValue ? userUnit.exp.Value - nextLvExp : (int?)null);
        userUnit.exp = (int)Mathf.Max (0f, userUnit.exp.Value);

        // 入ってきた経験値が足りていればLVUP
        if (userUnit.exp.HasValue && ((UnitManager.Instance.GetRequiredUnitExpToTheNextLevel (userUnit.level.Value, unit.unitRarityId.Value)) <= userUnit.exp.Value)) {
            // Recurses while the leftover still covers the next level; each nested call charges a
            // gold shortfall of 0, since exp already covers it, and saves, then this call saves
            // again.
            LevelUpUnit (ref user, ref userUnit);
        }

        // 保存
        UnitManager.Instance.UpdateNurtureUserUnit(userUnit);
        // UpdateNurtureUserUnit writes only if this unit is the nurture unit; SyncSaveUserUnit
        // then saves and pushes it either way, followed by the user.
        UnitManager.Instance.SyncSaveUserUnit(
            userUnit
        );
        UserManager.Instance.SyncSaveUser (
            user
        );
        return true;
    }

    /// <summary>
    /// 覚醒する
    /// </summary>
    /// <param name="user">ユーザ</param>
    /// <param name="userUnit">ユーザユニット</param>
    public bool DoArousal(ref Entity.User user, ref Entity.UserUnit userUnit, bool isRequireMedal = true)
    {
        // メダル数を取得
        var unit = UnitManager.Instance.FindUnit(userUnit.unitId.Value);
        // Arousal costs rarity × 100 medals: rarity 3 costs 300.
        int medal = GetRequiredMedalToArousal(unit.unitRarityId.Value);

        // メダルが足りているか
        if ((user.medal.HasValue) && medal > user.medal.Value)
        {
            // With isRequireMedal false a shortfall is ignored and no medals are taken; a null
            // medal count also skips the check.
            if (isRequireMedal)
            {
                return false;
            }
        }

        // 覚醒が最大値であるか
        if (IsMaxArousal(userUnit))
        {
            // The cap check comes after the medal check, so a maxed unit with too few medals also
            // returns false; either way nothing has changed yet.
            return false;
        }

        userUnit.arousal = (userUnit.arousal.HasValue ? userUnit.arousal.Value + 1 : (int?)null);

        // 保存
        UnitManager.Instance.UpdateNurtureUserUnit(userUnit);
        UnitManager.Instance.SyncSaveUserUnit(userUnit);

        if (isRequireMedal) {
            // Medals are taken only after the unit save, and only when required.
            user.medal = (user.medal.HasValue ? user.medal.Value - medal : (int?)null);
        }

        UserManager.Instance.SyncSaveUser(user);
        return true;
    }
    
    /// <summary>
    /// 戦術レベルを上げる
    /// </summary>
    /// <param name="user">ユーザ</param>
    /// <param name="userUnit">ユーザユニット</param>
    public bool LeveUpTactic(ref Entity.User user, ref Entity.UserUnit userUnit)
    {
        // メダル数を取得
        int medal = GetRequiredMedalToTheNextTacticLevel(userUnit.tacticLevel.Value);

        // メダルが足りているか
        if (user.medal.HasValue && medal > user.medal.Value) {
            // Tactic level n costs 120 × n medals, so 360 at level 3; a null medal count skips
            // this check.
            return false; 
        }

        // 戦術レベルが最大値であるか
        if (IsMaxTacticLevel(userUnit))
        {
            return false;
        }

        userUnit.tacticLevel = (userUnit.tacticLevel.HasValue ? userUnit.tacticLevel.Value + 1 : (int?)null);

        // 保存
        UnitManager.Instance.UpdateNurtureUserUnit(userUnit);
        UnitManager.Instance.SyncSaveUserUnit(userUnit);
        // The unit is saved before medals are deducted and the user is saved.
        user.medal = (user.medal.HasValue ? user.medal.Value - medal : (int?)null);
        UserManager.Instance.SyncSaveUser(user);
        return true;
    }

    /// <summary>
    /// 収穫する
    /// </summary>
    /// <param name="user">ユーザ</param>
    /// <param name="userUnit">ユーザユニット</param>
    public bool DoHarvest(ref Entity.User user, ref Entity.UserUnit userUnit)
    {
        return false;
    }

    /// <summary>
    /// 採集する
    /// </summary>
    /// <param name="user">ユーザ</param>
    /// <param name="userUnit">ユーザユニット</param>
    public bool BillCollecting(ref Entity.User user, ref Entity.UserUnit userUnit)
    {
        return false;
    }

    #region Action関係
    /// <summary>
    /// ゲームオブジェクトの画像を変更する
    /// </summary>
    /// <param name="file">画像</param>
    /// <param name="go">ゲームオブジェクト</param>
    /// <returns>ゲームオブジェクト</returns>
    public List<Image> ChangeSprite(List<GameObject> gos, string fileName, string spriteName)
    {
        // The sprite is looked up once and assigned to every image, even where ChangeSprite
        // returned early.
        var result = new List<Image>();
        Sprite sprite = FindSprite(fileName, spriteName);
        // ゲームオブジェクトをすべて
        foreach (GameObject go in gos) {
            Image img = ChangeSprite(go, fileName, spriteName);
            img.sprite = sprite;
            result.Add(img);
        }
        return result;
    }

    /// <summary>
    /// ゲームオブジェクトの画像を変更する
    /// </summary>
    /// <param name="file">画像</param>
    /// <param name="go">ゲームオブジェクト</param>
    /// <returns>ゲームオブジェクト</returns>
    public Image ChangeSprite(GameObject go, string fileName, string spriteName)
    {
        Image image = go.GetComponent<Image>();
        // Component.name is the GameObject's name, so the early return happens when the object is
        // named like the sprite.
        if (image.name == spriteName) {
            //画像が変わっていない場合は何もしない
            return image;
        }
        Sprite sprite = FindSprite(fileName, spriteName);
        image.sprite = sprite;
        return image;
    }

    /// <summary>
    /// 画像を取得する
    /// </summary>
    /// <param name="fileName">画像</param>
    /// <param name="spriteName">ゲームオブジェクト</param>
    /// <returns>ゲームオブジェクト</returns>
    public Sprite FindSprite(string fileName, string spriteName)
    {
        // The cache key joins path and sprite name: Sprites/attr_2 and attr_2 give
        // Sprites/attr_2_attr_2.
        string key = fileName + "_" + spriteName;
        if (Singleton<GlobalCache>.Instance.Sprites.ContainsKey(key))
        {
            return Singleton<GlobalCache>.Instance.Sprites[key];
        }

        // 指定ファイルからスプライトリストを取得
        var sprites = Resources.LoadAll<Sprite>(fileName);

        // 指定のスプライト名のデータを取得し設定
        Singleton<GlobalCache>.Instance.Sprites[key] = System.Array.Find(sprites, sprite => sprite.name.Equals(spriteName));

        // A missing sprite is cached as null, so later calls for the same key return null without
        // loading again.
        return Singleton<GlobalCache>.Instance.Sprites[key];
    }
    #endregion Action関係

    /// <summary>
    /// 攻撃可能範囲を描画する
    /// </summary>
    /// <param name="attackRange">攻撃可能範囲</param>
    /// <param name="rangeGroup">範囲指定文字列</param>
    /// <param name="utype">陣営</param>
    /// <param name="defRange">間隔</param>
    /// <param name="prefabPath">任意のレンジを使用する</param>
    public void DrawUpRanges(GameObject attackRange, string rangeGroup, BattleUnit.BattleUnitType utype, float defRange = 106f, string prefabPath = null)
    {
        // One marker per position; the prefab is the enemy or own range prefab unless prefabPath
        // overrides both.
        Vector3[] directions = GetAttackRangePositions(rangeGroup, defRange);

        foreach (Vector3 item in directions) {
            GameObject item2 = null;
            if (prefabPath == null)
            {
                if (utype == BattleUnit.BattleUnitType.Enemy)
                {
                    item2 = GameObjectUtility.AddChild(attackRange, "Views/Battle/EnemyRange", true);
                }
                else
                {
                    item2 = GameObjectUtility.AddChild(attackRange, "Views/Battle/Range", true);
                }
            } else {
                item2 = GameObjectUtility.AddChild(attackRange, prefabPath, true);
            }
                
            // Every marker is named Range and placed at its local position with unit scale.
            item2.name = "Range";
            RectTransform component = item2.GetComponent<RectTransform>();
            component.localPosition = item;
            component.localScale = new Vector3 (1f, 1f, 1f);
        }
    }

    public Vector3[] GetAttackRangePositions(string rangeGroup, float defRange = 106f)
    {
        // rangeGroup lists cells as x_y separated by |; 1_0|-1_0 with defRange 106 gives (106, 0,
        // 20) and (-106, 0, 20).
        var groups = rangeGroup.Split(new char[]{'|'});
        var directions = new Vector3[groups.Length];
        for (var i = 0; i < groups.Length; i++) {
            directions[i] = GetAttackRangePosition(groups[i], defRange);
        }
        return directions;
    }
    
    public Vector3 GetAttackRangePosition(string range, float defRange = 106f)
    {
        var item = range.Split(new char[]{'_'});
        // Both parts are read with float.Parse and scaled by defRange; z is fixed at 20.
        return new Vector3 (float.Parse(item[0])*defRange, float.Parse(item[1])*defRange, 20f);
    }

    /// <summary>
    /// キャンバスを描画する
    /// </summary>
    /// <param name="unitBase">ユニットのベース</param>
    /// <param name="canvasName">キャンバス名</param>
    public GameObject DrawUpStatusCanvas(GameObject unitBase, string canvasName)
    {
        GameObject subCanvas = GameObjectUtility.FindChild(canvasName, unitBase);
        // The canvas is found by name under unitBase and its transform reset before use.
        ResetStatusCanvasTransform(subCanvas);
        return subCanvas;
    }

    /// <summary>
    /// ステータスキャンバスの初期値を指定する
    /// </summary>
    /// <param name="go">キャンバス</param>
    public void ResetStatusCanvasTransform(GameObject go)
    {
        RectTransform rectTransform = go.GetComponent<RectTransform> ();
        rectTransform.anchorMax = new Vector2 (0.5f, 0.5f);
        rectTransform.anchorMin = new Vector2 (0.5f, 0.5f);
        rectTransform.pivot = new Vector2 (0.5f, 0.5f);
        rectTransform.localScale = new Vector3 (1f, 1f, 0f);
        // Centered with a 106 by 106 size, the same as the default defRange cell spacing; z scale
        // is 0.
        rectTransform.sizeDelta = new Vector2 (106f, 106f);
        rectTransform.localPosition = new Vector3 (0f, 0f, 0f);
    }
    
    private void SaveNurtureUserUnit(Entity.UserUnit unit)
    {
        // Marks the unit unsynced, applies the nurture-conditioned update, then saves and pushes.
        unit.sync = 0;
        UnitManager.Instance.UpdateNurtureUserUnit(unit);
        UnitManager.Instance.SyncSaveUserUnit(unit);
    }

    public void onUnitnameEndEdit(string content, InputField input, Entity.UserUnit unit)
    {
        // Fetched first to compare with the stored name, so the unit must be owned.
        Entity.UserUnit entity = UnitManager.Instance.FindUserUnitByUnitId(unit.unitId.Value);
        if (content == null || content.Length < 1)
        {
            // 何も入力されていなかったときは、元通り
            onEndEditInputFeild(input, unit.userUnitName);
            return;
        }

        // 改行、タブの選択
        content = GameUtils.RemoveNewLineAndTab(content);
        // After newline and tab removal, single and double quotes are stripped, so a name typed as
        // a'b is saved as ab.
        content = content.Replace("'", string.Empty).Replace("\"", string.Empty);
        onEndEditInputFeild(input, content);

        // Only a changed name triggers a save and push.
        if (!entity.userUnitName.Equals(content))
        {
            unit.userUnitName = content;
            // ここからアップデート
            SaveNurtureUserUnit(unit);
        }
    }

    public void onEndEditInputFeild(InputField input, string content)
    {
        // Both the field's text and its display component are set so the shown text updates at
        // once.
        input.text = content;
        // テキストの更新
        input.textComponent.text = content;
    }
    
    public Entity.Unit GetUnitByUnittypeId(int unitTypeId)
    {
        // Reads the Unit row without going through the CreateUnitQueryStatement join, unlike
        // FindUnit.
        return unitDao.GetOne(DBManager.Instance.MasterDb, "SELECT * FROM Unit WHERE unitTypeId = " + unitTypeId);
    }
    
    public int GetUnitIdByUnittypeId(int unitTypeId)
    {
        // First match only; 0 when no unit has that type.
        string sql = "SELECT unitId FROM Unit WHERE unitTypeId = " + unitTypeId +" LIMIT 1";
        SQLiteQuery query = new SQLiteQuery (DBManager.Instance.MasterDb, sql);
        int unitId = 0;
        while (query.Step()) {
            unitId = query.GetInteger("unitId");
            break;
        }
        query.Release ();
        return unitId;
    }

    #region ガチャ
    public List<GachaResult> GetCharaFromGacha(int gachaID, int count)
    {
        //DBのガチャデータから結果を取得
        List<GachaResult> results = new List<GachaResult>();

        // Each draw is independent, so the same unit can come back several times.
        for (int counter = 0; counter < count; counter++)
        {
            //大体の比をためるために100であそぶ
            float para = UnityEngine.Random.Range(0f, 100f);
            // Random.Range gives a float from 0 to 100, which StoreManager.GetCharacter uses to
            // pick the gacha row for this draw.
            Entity.Gacha gacha = StoreManager.Instance.GetCharacter(gachaID, para);
            GachaResult singleResult = new GachaResult();
            int value = gacha.UnitId.Value;
            singleResult.UnitId = value;

            results.Add(singleResult);
        }

        return results;
    }
    #endregion
}
