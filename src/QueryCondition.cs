using System.Collections.Generic;

/// <summary>
/// WHERE condition for GenericDao: a row matches when it equals every non-null field of each
/// object given.
/// </summary>
public class QueryCondition<T>
{
    public List<T> EqualConditions { get; private set; }

    public QueryCondition<T> WithEqualConditions(List<T> conditions) {
        this.EqualConditions = conditions;
        return this;
    }
}
