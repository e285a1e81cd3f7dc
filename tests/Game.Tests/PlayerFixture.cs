using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public static class TestEnvironment
    {
        /// <summary>Where the web API is when no test started its stand-in: a closed loopback port, never the code's default address.</summary>
        public const string NoWebApi = "http://127.0.0.1:9/";

        /// <summary>Every run keeps its data (PlayerPrefs, databases, logs) in a fresh folder.</summary>
        [ModuleInitializer]
        internal static void Init()
        {
            var folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", folder);
            Environment.SetEnvironmentVariable("GAME_SERVER_IP", "127.0.0.1");
            Environment.SetEnvironmentVariable("GAME_API_BASE_URL", NoWebApi);
            ThreadPool.SetMinThreads(64, 64);
        }

        /// <summary>A loopback port nothing listens on.</summary>
        public static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static bool WaitUntil(Func<bool> condition, double seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }

    [CollectionDefinition("Player")]
    public class PlayerCollection : ICollectionFixture<PlayerFixture>
    {
    }

    /// <summary>The Unity player as the Host runs it: its scenes, from the boot scene on, on a thread of its own.</summary>
    public sealed class PlayerFixture
    {
        public PlayerFixture()
        {
            using var started = new ManualResetEventSlim();
            new Thread(() =>
            {
                Host.Program.RegisterScenes();
                Player.Start(Host.Program.BootScene);
                started.Set();
                Player.Run();
            }) { IsBackground = true, Name = "player" }.Start();
            started.Wait();
        }

        /// <summary>Runs the action on the main thread between two frames, as a click would, and waits for it.</summary>
        public void OnMain(Action action) => OnMain<object>(() =>
        {
            action();
            return null;
        });

        public T OnMain<T>(Func<T> function)
        {
            if (Thread.CurrentThread == Player.MainThread) return function();
            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Player.Post(() =>
            {
                try
                {
                    result = function();
                }
                catch (Exception e)
                {
                    error = e;
                }
                done.Set();
            });
            if (!done.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("The main thread did not answer.");
            if (error != null) throw new Exception("On the main thread: " + error.Message, error);
            return result;
        }

        public bool WaitUntil(Func<bool> condition, double seconds = 10) => TestEnvironment.WaitUntil(() => OnMain(condition), seconds);
    }
}
