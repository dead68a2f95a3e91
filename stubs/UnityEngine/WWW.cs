// Stand-in for Unity's WWW download, handing on to HttpClient (EngineHost.Http, with the http_proxy setting); it can be
// yielded from a coroutine and is done when the whole answer is in.
using System;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Task task;
        byte[] data = new byte[0];

        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return task.IsCompleted; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        public byte[] bytes { get { return data; } }
        public int size { get { return data.Length; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
        public override bool keepWaiting { get { return !isDone; } }

        public WWW(string url)
        {
            this.url = url;
            EngineHost.NetworkStarted();
            task = Task.Run(Fetch);
        }

        async Task Fetch()
        {
            try
            {
                var answer = await EngineHost.Http().GetAsync(url);
                if (answer.IsSuccessStatusCode) data = await answer.Content.ReadAsByteArrayAsync();
                else error = (int)answer.StatusCode + " " + answer.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                EngineHost.NetworkFinished();
            }
        }

        public void Dispose() { }
    }
}
