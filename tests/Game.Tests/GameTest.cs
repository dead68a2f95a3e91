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

        protected GameTest()
        {
            PersistentPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(PersistentPath);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", PersistentPath);
            EngineHost.Reset();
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
        }
    }
}
