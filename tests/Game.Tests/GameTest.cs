using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test gets a fresh persistent folder and an empty scene.</summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string PersistentPath;

        static GameServer.Server server;

        /// <summary>The game server stand-in, started once on a free loopback port; the proxy setting points at it.</summary>
        protected static GameServer.Server Server
        {
            get
            {
                if (server == null)
                {
                    server = new GameServer.Server(Path.Combine(RepoRoot, "stubs/GameServer/data"));
                    server.Start(0).Wait();
                    AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Stop().Wait();
                    Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + server.Port);
                }
                return server;
            }
        }

        protected GameTest()
        {
            PersistentPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(PersistentPath);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", PersistentPath);
            EngineHost.Reset();
            ForgetCachedToken();
        }

        /// <summary>Drops the token GameDataManager keeps in memory, as a restart of the app does.</summary>
        protected static void ForgetCachedToken()
        {
            typeof(GameDataManager).GetField("token", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>Another device: a persistent folder of its own and no token in memory.</summary>
        protected void SwitchDevice(string folder)
        {
            string path = Path.Combine(PersistentPath, folder);
            Directory.CreateDirectory(path);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", path);
            ForgetCachedToken();
        }

        class Runner : MonoBehaviour { }

        /// <summary>Runs a coroutine of the game to its end and gives the last value it yielded.</summary>
        protected static object Run(System.Collections.IEnumerator routine, float maxRealSeconds = 30)
        {
            bool done = false;
            var runner = new GameObject("test-runner").AddComponent<Runner>();
            runner.StartCoroutine(Then(runner.StartCoroutine(routine), () => done = true));
            Assert.True(EngineHost.RunUntil(() => done, maxRealSeconds), "the coroutine did not end");
            EngineHost.Settle();
            UnityEngine.Object.Destroy(runner.gameObject);
            return routine.Current;
        }

        static System.Collections.IEnumerator Then(Coroutine first, Action then)
        {
            yield return first;
            then();
        }

        /// <summary>Starts the game as the Player does (main_scene) and waits for its first view.</summary>
        protected static GameObject StartGame()
        {
            _ = Server;
            Application.LoadLevel("main_scene");
            Assert.True(EngineHost.RunUntil(() => EngineHost.OpenView() != null, 60), "no view opened");
            EngineHost.Settle();
            return EngineHost.OpenView();
        }

        protected static GameObject Find(string path)
        {
            var go = EngineHost.FindIn(EngineHost.OpenView(), path);
            Assert.True(go != null, "no active " + path + " in " + EngineHost.OpenView()?.name);
            return go;
        }

        /// <summary>Taps the object as the Player's tap does, then lets the screen settle.</summary>
        protected static void Tap(string path)
        {
            Assert.True(UnityEngine.EventSystems.EventSystem.Tap(Find(path)), "the tap on " + path + " reached nothing");
            EngineHost.RunFrame();
            EngineHost.Settle();
        }

        protected static void Type(string path, string text)
        {
            Find(path).GetComponents<UnityEngine.UI.InputField>()[0].Type(text);
            EngineHost.RunFrame();
            EngineHost.Settle();
        }

        protected static string TextOf(string path) { return Find(path).GetComponents<UnityEngine.UI.Text>()[0].text; }

        protected static string ViewName { get { return EngineHost.OpenView()?.name; } }

        protected static bool Shown(string path) { return EngineHost.FindIn(EngineHost.OpenView(), path) != null; }

        /// <summary>Opens a view as its callers do and lets it settle.</summary>
        protected static void Open(string view, params object[] parameters) { ViewLoader.Instance.CleanLoad(view, parameters); EngineHost.Settle(); }

        /// <summary>Changes the player's data and saves it as the game does.</summary>
        protected static void SetUser(Action<Entity.User> change)
        {
            var user = UserManager.Instance.FindUser();
            change(user);
            UserManager.Instance.SyncSaveUser(user);
        }

        /// <summary>Puts the server's master data where the master-data download would unpack it.</summary>
        protected void InstallMasterDb()
        {
            string sql = File.ReadAllText(Path.Combine(RepoRoot, "stubs/GameServer/data/master.sql"));
            using (var c = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(PersistentPath, "master.db") + ";Pooling=False"))
            {
                c.Open();
                var cmd = c.CreateCommand();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        protected static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "Game.sln"))) dir = dir.Parent;
                return dir.FullName;
            }
        }

        public virtual void Dispose()
        {
            EngineHost.Reset();
            try { Directory.Delete(PersistentPath, true); } catch (IOException) { }
        }
    }
}
