using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

/// <summary>
/// Reads and writes the table named like T. Rows map to the fields of T (public and private) by
/// column name; columns without a field are skipped and fields without a column stay null.
/// </summary>
public class GenericDao<T> where T : new()
{
    /// <summary>
    /// Computed once per T; read-only fields and names containing '&lt;', such as auto-property
    /// backing fields, are left out.
    /// </summary>
    private static readonly FieldInfo[] fields = typeof(T)
        .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .Where(f => !f.IsInitOnly && !f.Name.Contains("<"))
        .ToArray();

    private string Table { get { return typeof(T).Name; } }

    public List<T> Get(SQLiteDB db) {
        return Get(db, "SELECT * FROM " + Table);
    }

    public List<T> Get(SQLiteDB db, string sql) {
        return Query(db, sql, new List<object>());
    }

    /// <summary>
    /// Reads every row of sql and keeps the first, or default(T) when there is none.
    /// </summary>
    public T GetOne(SQLiteDB db, string sql) {
        return Get(db, sql).FirstOrDefault();
    }

    public T GetOne(SQLiteDB db, QueryCondition<T> condition) {
        var values = new List<object>();
        return Query(db, "SELECT * FROM " + Table + Where(condition, values) + " LIMIT 1", values).FirstOrDefault();
    }

    /// <summary>
    /// 全フィールドで行を挿入する。主キーが同じ行は置き換える
    /// </summary>
    public void Put(SQLiteDB db, T obj) {
        // Example: for UserKey with only the fields userId and key, this gives INSERT OR REPLACE
        // INTO UserKey (userId, key) VALUES (?, ?).
        var columns = Columns(db).Select(c => FieldOf(c)).Where(f => f != null).ToList();
        string sql = "INSERT OR REPLACE INTO " + Table + " (" + string.Join(", ", columns.Select(f => f.Name))
            + ") VALUES (" + string.Join(", ", columns.Select(f => "?")) + ")";
        Execute(db, sql, columns.Select(f => f.GetValue(obj)).ToList());
    }

    /// <summary>
    /// 条件に合う行に、objのnullでないフィールドを設定する
    /// </summary>
    public void Update(SQLiteDB db, T obj, QueryCondition<T> condition) {
        // Fields of non-nullable value types never read as null, so they are always written; only
        // null reference or nullable fields are skipped.
        var set = Columns(db).Select(c => FieldOf(c)).Where(f => f != null && f.GetValue(obj) != null).ToList();
        if (set.Count == 0) {
            return;
        }
        // SET values go in before Where appends its own, matching the order of the ? placeholders
        // in the statement.
        var values = set.Select(f => f.GetValue(obj)).ToList();
        Execute(db, "UPDATE " + Table + " SET " + string.Join(", ", set.Select(f => f.Name + " = ?")) + Where(condition, values), values);
    }

    public void Delete(SQLiteDB db) {
        Execute(db, "DELETE FROM " + Table, new List<object>());
    }

    public void Delete(SQLiteDB db, QueryCondition<T> condition) {
        var values = new List<object>();
        Execute(db, "DELETE FROM " + Table + Where(condition, values), values);
    }

    public int Count(SQLiteDB db) {
        return Count(db, "SELECT COUNT(*) AS count FROM " + Table);
    }

    /// <summary>
    /// sqlの count 列を読む
    /// </summary>
    public int Count(SQLiteDB db, string sql) {
        return CountOf(db, sql, new List<object>());
    }

    public int Count(SQLiteDB db, QueryCondition<T> condition) {
        var values = new List<object>();
        return CountOf(db, "SELECT COUNT(*) AS count FROM " + Table + Where(condition, values), values);
    }

    public void Drop(SQLiteDB db) {
        Execute(db, "DROP TABLE IF EXISTS " + Table, new List<object>());
    }

    public void Create(SQLiteDB db, string ddl) {
        Execute(db, ddl, new List<object>());
    }

    private int CountOf(SQLiteDB db, string sql, List<object> values) {
        SQLiteQuery query = Prepare(db, sql, values);
        // A query that returns no row gives 0.
        int count = query.Step() ? query.GetInteger("count") : 0;
        query.Release();
        return count;
    }

    /// <summary>
    /// Each non-null field of each condition object becomes one term, and the terms are joined with
    /// AND. With no terms the result is empty, so Update, Delete and Count then cover every row.
    /// </summary>
    private string Where(QueryCondition<T> condition, List<object> values) {
        var terms = new List<string>();
        foreach (T obj in condition.EqualConditions) {
            foreach (FieldInfo f in fields) {
                object v = f.GetValue(obj);
                if (v != null) {
                    terms.Add(f.Name + " = ?");
                    values.Add(v);
                }
            }
        }
        return terms.Count == 0 ? "" : " WHERE " + string.Join(" AND ", terms);
    }

    private List<T> Query(SQLiteDB db, string sql, List<object> values) {
        var list = new List<T>();
        SQLiteQuery query = Prepare(db, sql, values);
        while (query.Step()) {
            T obj = new T();
            foreach (string column in query.Names) {
                FieldInfo f = FieldOf(column);
                object v = query.GetValue(column);
                if (f != null && v != null) {
                    // Nullable fields get the value converted to their underlying type, for
                    // example int for an int? field.
                    Type type = Nullable.GetUnderlyingType(f.FieldType) ?? f.FieldType;
                    f.SetValue(obj, Convert.ChangeType(v, type));
                }
            }
            list.Add(obj);
        }
        query.Release();
        return list;
    }

    private void Execute(SQLiteDB db, string sql, List<object> values) {
        SQLiteQuery query = Prepare(db, sql, values);
        query.Step();
        query.Release();
    }

    private static SQLiteQuery Prepare(SQLiteDB db, string sql, List<object> values) {
        var query = new SQLiteQuery(db, sql);
        foreach (object v in values) {
            query.Bind(v);
        }
        return query;
    }

    private static FieldInfo FieldOf(string column) {
        // Returns the first field whose name equals the column ignoring case, or null.
        return fields.FirstOrDefault(f => string.Equals(f.Name, column, StringComparison.OrdinalIgnoreCase));
    }

    private List<string> Columns(SQLiteDB db) {
        var columns = new List<string>();
        SQLiteQuery query = new SQLiteQuery(db, "PRAGMA table_info(" + Table + ")");
        while (query.Step()) {
            columns.Add(query.GetString("name"));
        }
        query.Release();
        return columns;
    }
}
