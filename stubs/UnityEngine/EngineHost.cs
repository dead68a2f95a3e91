// The host's side of the engine stand-in: the frame loop that the Player and the tests drive
// (RunFrame, RunFor, RunUntil, Settle), end-of-frame destruction, and the count of network work
// under way that HTTP.Request and WWW keep.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static int pendingNetwork;

        /// <summary>Exceptions that reached the engine, as Unity logs them.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static int PendingNetwork { get { return Volatile.Read(ref pendingNetwork); } }
        public static void NetworkStarted() { Interlocked.Increment(ref pendingNetwork); }
        public static void NetworkFinished() { Interlocked.Decrement(ref pendingNetwork); }

        static readonly Dictionary<string, HttpClient> httpClients = new Dictionary<string, HttpClient>();

        /// <summary>
        /// The HttpClient that WWW and the HTTP plug-in's replacement send through. The proxy setting http_proxy
        /// is read at each call, so the game reaches the game server stand-in where the host points it.
        /// </summary>
        public static HttpClient Http()
        {
            string proxy = Environment.GetEnvironmentVariable("http_proxy") ?? "";
            lock (httpClients)
            {
                if (!httpClients.TryGetValue(proxy, out var client))
                {
                    var handler = new HttpClientHandler { UseProxy = proxy != "", Proxy = proxy != "" ? new WebProxy(proxy) : null };
                    client = httpClients[proxy] = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
                }
                return client;
            }
        }

        internal static void ScheduleDestroy(Object obj, float at) { destroyQueue.Add((obj, at)); }

        /// <summary>Runs one frame: Start, Update, due Invokes, coroutines, LateUpdate, then the destroys that are due.</summary>
        public static void RunFrame()
        {
            Time.Advance();
            var behaviours = ActiveBehaviours();
            foreach (var mb in behaviours) if (!mb.started && mb.isActiveAndEnabled && !mb.isDestroyed) { mb.started = true; Messages.Call(mb, "Start"); }
            foreach (var mb in behaviours) if (mb.started && mb.isActiveAndEnabled && !mb.isDestroyed) Messages.Call(mb, "Update");
            foreach (var mb in ActiveBehaviours())
            {
                foreach (var inv in mb.invocations.Where(i => i.at <= Time.time).ToList())
                {
                    if (inv.repeat > 0) inv.at += inv.repeat; else mb.invocations.Remove(inv);
                    Messages.Call(mb, inv.method);
                }
                foreach (var co in mb.coroutines.ToArray()) if (!mb.isDestroyed && mb.gameObject.activeInHierarchy) co.Step();
            }
            foreach (var mb in ActiveBehaviours()) if (mb.started && mb.isActiveAndEnabled && !mb.isDestroyed) Messages.Call(mb, "LateUpdate");
            foreach (var item in destroyQueue.Where(d => d.at <= Time.time).ToList())
            {
                destroyQueue.Remove(item);
                item.obj.DestroyNow();
            }
            Input.EndFrame();
            if (PendingNetwork > 0) Thread.Sleep(1);
        }

        /// <summary>A finger's drag: presses at from, moves to to over a few frames, holds there a frame and releases.</summary>
        public static void Drag(Vector3 from, Vector3 to, int frames = 6)
        {
            Input.Set(from, true);
            RunFrame();
            for (int i = 1; i <= frames; i++)
            {
                Input.Set(Vector3.Lerp(from, to, i / (float)frames), true);
                RunFrame();
            }
            Input.Set(to, false);
            RunFrame();
        }

        static List<MonoBehaviour> ActiveBehaviours()
        {
            return GameObject.live.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        }

        /// <summary>Runs frames for this many seconds of game time.</summary>
        public static void RunFor(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end - 0.0001f) RunFrame();
        }

        /// <summary>Runs frames until the condition holds; false if it did not within the wall-clock bound.</summary>
        public static bool RunUntil(Func<bool> condition, float maxRealSeconds = 60f)
        {
            var deadline = DateTime.UtcNow.AddSeconds(maxRealSeconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline) return false;
                RunFrame();
            }
            return true;
        }

        /// <summary>Runs frames until no network work is under way and a few more frames have passed.</summary>
        public static void Settle(float maxRealSeconds = 30f)
        {
            int quiet = 0;
            RunUntil(() => (quiet = PendingNetwork == 0 ? quiet + 1 : 0) > 30, maxRealSeconds);
        }

        /// <summary>The open view: the newest live, active root object made from a prefab.</summary>
        public static GameObject OpenView()
        {
            return GameObject.live.LastOrDefault(g => g.isPlaceholder && g.transform.parent == null && g.activeInHierarchy);
        }

        /// <summary>The first active object in the subtree whose name or path (A/B/C) ends as asked.</summary>
        public static GameObject FindIn(GameObject root, string path)
        {
            if (root == null) return null;
            return root.Subtree().FirstOrDefault(g => g.activeInHierarchy && PathOf(g, root).EndsWith("/" + path.Trim('/')));
        }

        static string PathOf(GameObject g, GameObject root)
        {
            string path = "";
            for (var t = g.transform; t != null; t = t.parent) { path = "/" + t.name + path; if (t.gameObject == root) break; }
            return path;
        }

        /// <summary>Destroys every live object (a fresh scene for the next test).</summary>
        public static void Reset()
        {
            foreach (var g in GameObject.live.ToArray()) if (g.transform.parent == null) g.DestroyNow();
            destroyQueue.Clear();
            Exceptions.Clear();
        }

        /// <summary>
        /// Missing-art rule: a Find that matches no live object takes the object for a part of the newest live
        /// placeholder prefab, and makes it there as a blank placeholder. With no such prefab live, nothing is
        /// found, as in Unity (LoadCommonObject relies on that to load common_scene once); nor is a numbered tag
        /// beyond a series that the view's outline writes whole (T_-6 beside T_0 .. T_53), nor an object named
        /// or tagged like a prefab the game has loaded, or with a tag the game's code sets (Line): only the game
        /// makes those.
        /// </summary>
        internal static GameObject MissingObject(string name, string tag)
        {
            var host = OpenView();
            if (host == null || Resources.IsMadeByGame(name, tag)) return null;
            // an outline that writes a numbered series of tagged parts (T_0 .. T_53) writes all of it
            string series = tag == null ? null : System.Text.RegularExpressions.Regex.Replace(tag, "-?[0-9]+$", "");
            if (series != tag && host.Subtree().Any(g => g.isOutlined && g.tag != series && System.Text.RegularExpressions.Regex.Replace(g.tag, "[0-9]+$", "") == series)) return null;
            var made = new GameObject(name ?? tag, host.transform.GetType()) { isPlaceholder = true };
            if (tag != null) made.tag = tag;
            made.transform.SetParent(host.transform, false);
            return made;
        }

        internal static GameObject MakeBlankChild(GameObject parent, string name)
        {
            var child = new GameObject(name, parent.transform.GetType()) { isPlaceholder = true };
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
