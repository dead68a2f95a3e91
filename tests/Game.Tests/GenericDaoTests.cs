/*
 * Exercises GenericDao against the user and master databases: Put, Update, Delete, Count and Get
 * on UserUnit rows, with conditions built from example objects whose set fields become equality
 * tests.
 */
using System.Collections.Generic;
using Entity;
using Xunit;

namespace Game.Tests
{
    public class GenericDaoTests : GameTest
    {
        readonly GenericDao<UserUnit> units = new GenericDao<UserUnit>();

        /// <summary>
        /// Wraps one example object as an equality condition; the tests rely on its null fields
        /// being ignored, so { unitId = 2, sync = 0 } matches on those two only.
        /// </summary>
        static QueryCondition<UserUnit> Where(UserUnit u)
        {
            return new QueryCondition<UserUnit>().WithEqualConditions(new List<UserUnit> { u });
        }

        [Fact]
        public void PutInsertsOrReplacesByKey()
        {
            var db = DBManager.Instance.UserDb;
            units.Put(db, new UserUnit { userId = "u", unitId = 1, level = 1, leader = 1 });
            // Same userId and unitId as the row before: the whole row is replaced, which is why
            // leader reads null afterwards.
            units.Put(db, new UserUnit { userId = "u", unitId = 1, level = 7 });
            units.Put(db, new UserUnit { userId = "u", unitId = 2, level = 3 });
            Assert.Equal(2, units.Count(db));
            var one = units.GetOne(db, "SELECT * FROM UserUnit WHERE unitId = 1");
            Assert.Equal(7, one.level);
            Assert.Null(one.leader);
        }

        [Fact]
        public void UpdateSetsOnlyNonNullFieldsOfMatchingRows()
        {
            var db = DBManager.Instance.UserDb;
            units.Put(db, new UserUnit { userId = "u", unitId = 1, level = 1, sync = 0, userUnitName = "a" });
            units.Put(db, new UserUnit { userId = "u", unitId = 2, level = 1, sync = 0, userUnitName = "b" });
            // Only level is non-null in the value object, so only level changes, and only in rows
            // with unitId 2 and sync 0.
            units.Update(db, new UserUnit { level = 5 }, Where(new UserUnit { unitId = 2, sync = 0 }));
            Assert.Equal(1, units.GetOne(db, Where(new UserUnit { unitId = 1 })).level);
            var changed = units.GetOne(db, Where(new UserUnit { unitId = 2 }));
            Assert.Equal(5, changed.level);
            Assert.Equal("b", changed.userUnitName);
        }

        [Fact]
        public void DeleteAndCountFollowTheCondition()
        {
            var db = DBManager.Instance.UserDb;
            // Units 1 and 3 get sync 0, unit 2 gets sync 1.
            for (int i = 1; i <= 3; i++) units.Put(db, new UserUnit { userId = "u", unitId = i, sync = i == 2 ? 1 : 0 });
            Assert.Equal(2, units.Count(db, Where(new UserUnit { sync = 0 })));
            Assert.Equal(1, units.Count(db, "SELECT COUNT(*) AS count FROM UserUnit WHERE sync = 1"));
            units.Delete(db, Where(new UserUnit { sync = 0 }));
            Assert.Equal(new List<int?> { 2 }, units.Get(db).ConvertAll(u => u.unitId));
            // Without a condition, Delete empties the table.
            units.Delete(db);
            Assert.Equal(0, units.Count(db));
            // GetOne gives null, not an exception, when no row matches.
            Assert.Null(units.GetOne(db, Where(new UserUnit { unitId = 2 })));
        }

        [Fact]
        public void PrivateSerializedFieldsAreFilledFromTheMasterData()
        {
            // The Gacha rows come from master.sql loaded into master.db in the persistent folder.
            InstallMasterDb();
            var gachas = new GenericDao<Gacha>().Get(DBManager.Instance.MasterDb, "SELECT * FROM Gacha WHERE gachaTypeId = 1");
            Assert.Equal(4, gachas.Count);
            // UnitId, GachaTypeId and TotalAbsOdds are read back from private serialized fields,
            // which the DAO has to fill.
            Assert.Equal(12, gachas[0].UnitId);
            Assert.Equal(1, gachas[0].GachaTypeId);
            Assert.Equal(40.0, gachas[0].TotalAbsOdds);
        }
    }
}
