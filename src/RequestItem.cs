/*
 * Generic wrapper that carries a single value of T in its item field.
 */
using UnityEngine;

public class RequestItem<T>
{
    public T item;
}
