// Video-service stand-in for the YouTube player plug-in: no video service can be reached here, so
// LoadVideo ends with an error and the game shows its network-error text.
using System.Collections;

public class YoutubeVideo
{
    public string error;
    public string url;

    public IEnumerator LoadVideo(string videoId)
    {
        yield return null;
        url = null;
        error = "no video service is reachable: " + videoId;
    }
}
