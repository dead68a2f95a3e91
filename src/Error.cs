/// <summary>
/// Holds a numeric code and a message; ResponseItem and ResponseItems carry it in their error
/// field.
/// </summary>
public class Error{
    public int code;
    public string message;
}
