/*
 * Carries a list of T in item, with a cursor string alongside it.
 */
using UnityEngine;
using System.Collections.Generic;

public class RequestItems<T>
{
    public List<T> item;
    public string cursor;
}
