using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queues downloads and runs them one after another with WWW once Excute is called. Each request's
/// callback gets its finished WWW; OnError fires for a failed download and OnFinish when the queue
/// is empty.
/// </summary>
public class DownloadManager : SingletonMonoBehaviourFast<DownloadManager>
{
    public class Request
    {
        public string url;
        public Action<WWW> callback;

        public Request(string url, Action<WWW> callback) {
            this.url = url;
            this.callback = callback;
        }
    }

    public event Action<string> OnError;
    public event Action OnFinish;

    private Queue<Request> requests = new Queue<Request>();
    private bool isRunning = false;

    public void Push(Request request) {
        requests.Enqueue(request);
    }

    public void Excute() {
        if (!isRunning) {
            StartCoroutine(Download());
        }
    }

    private IEnumerator Download() {
        isRunning = true;
        while (requests.Count > 0) {
            Request request = requests.Dequeue();
            WWW www = new WWW(request.url);
            yield return www;
            if (!string.IsNullOrEmpty(www.error)) {
                Debug.Log("Download error: " + request.url + " " + www.error);
                if (OnError != null) OnError(www.error);
            } else {
                request.callback(www);
            }
        }
        isRunning = false;
        if (OnFinish != null) OnFinish();
    }
}
