/*
 * Opens each SQLite database lazily on first access to its property and keeps the handle for the
 * life of this object, closing both in OnDestroy. The user database runs every CREATE TABLE IF NOT
 * EXISTS statement on each open, so a fresh file gets all tables and an existing one is left as
 * is. The master database is opened without any setup.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Holds the two databases: the player's own (user.db, its tables created when absent) and the
/// master data (master.db) that AppDataManager downloads and unpacks into persistentDataPath.
/// </summary>
public class DBManager : SingletonMonoBehaviourFast<DBManager>
{
    public const string USER_DB_FILENAME = "user.db";
    public const string MASTER_DB_FILENAME = "master.db";

    // ユーザーデータのテーブル (UserPurchaseはUserManagerが作る)
    private static readonly string[] userTables = {
        "CREATE TABLE IF NOT EXISTS User (userId text PRIMARY KEY, partyName text, partyLevel integer, gold integer, medal integer, smedal integer, food integer, ruby integer, bcoin integer, purchasedRuby integer, partyOffensePoint integer, partyDefensePoint integer, partyExp integer, creationTime integer, updateTime integer, harvestTime integer, collectingTime integer, traningTime integer, adCount integer, adDate integer, sync integer)",
        "CREATE TABLE IF NOT EXISTS UserKey (userId text PRIMARY KEY, key text, sync integer, creationTime integer)",
        "CREATE TABLE IF NOT EXISTS UserUnit (userId text, userUnitName text, unitId integer PRIMARY KEY, leader integer, nurture integer, level integer, arousal integer, party integer, evolution integer, tacticLevel integer, exp integer, updateTime integer, sync integer, creationTime integer)",
        "CREATE TABLE IF NOT EXISTS UserQuest (userId text, unitId integer, level integer, numberOfWin integer, updateTime integer, sync integer, creationTime integer, PRIMARY KEY (unitId, level))",
        "CREATE TABLE IF NOT EXISTS UserReward (userId text, rewardId text, rewardName text, rewardTypeId integer, itemId integer, itemNum integer, distTime integer, endTime integer, updateTime integer, removed integer, sync integer, creationTime integer, PRIMARY KEY (rewardId, itemId))",
        "CREATE TABLE IF NOT EXISTS UserNotice (noticeId integer PRIMARY KEY, noticeTypeId integer, title text, content text, removed integer, distTime integer, endTime integer, updateTime integer, creationTime integer)",
    };

    private SQLiteDB userDb;
    private SQLiteDB masterDb;

    public SQLiteDB UserDb {
        get {
            // The null check makes the open and table setup happen only once; later calls return
            // the same handle.
            if (userDb == null) {
                userDb = new SQLiteDB();
                userDb.Open(Path.Combine(Application.persistentDataPath, USER_DB_FILENAME));
                foreach (string ddl in userTables) {
                    SQLiteQuery query = new SQLiteQuery(userDb, ddl);
                    // One Step runs a DDL statement, and each query is released before the next
                    // one is prepared.
                    query.Step();
                    query.Release();
                }
            }
            return userDb;
        }
    }

    public SQLiteDB MasterDb {
        get {
            if (masterDb == null) {
                masterDb = new SQLiteDB();
                masterDb.Open(Path.Combine(Application.persistentDataPath, MASTER_DB_FILENAME));
            }
            return masterDb;
        }
    }

    private void OnDestroy() {
        // Only databases that were opened are closed, since the properties open them lazily.
        if (userDb != null) userDb.Close();
        if (masterDb != null) masterDb.Close();
    }
}
