/// <summary>
/// Holds the auth token that GameDataManager encrypts to disk and caches.
/// </summary>
public class GameData{
    public string token;
}
