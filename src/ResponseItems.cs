/*
 * Holds one page of T results with an Error and paging numbers: total pages, current page, a long
 * total count and an offset.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using Entity;

public class ResponseItems<T> {
    public List<T> item;
    public Error error;
    public int totalPage;
    public int currentPage;
    public long totalCount;
    public int offset;
}
