/*
 * Pairs one result of type T with an Error; error stays null unless something sets it.
 */
using Entity;

public class ResponseItem<T> {
    public T item;
    public Error error;
}
