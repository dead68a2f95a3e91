/*
 * Declares delegates for exporting objects to a JsonWriter and importing values, in untyped and
 * generic forms.
 */
namespace LitJson
{
    delegate void ExporterFunc (object obj, JsonWriter writer);
    public delegate void ExporterFunc<T> (T obj, JsonWriter writer);
    delegate object ImporterFunc (object input);
    public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
}
