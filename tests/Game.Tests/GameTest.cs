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

        public virtual void Dispose()
        {
            EngineHost.Reset();
        }
    }
}
