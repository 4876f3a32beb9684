using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs the example's scenes frame by frame on a data folder of the tests' own.</summary>
    public static class Player
    {
        public const float FRAME = 1f / 60f;
        public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "padsampler-tests-" + Environment.ProcessId);

        /// <summary>A new player on an empty data folder.</summary>
        public static void Fresh()
        {
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
            Directory.CreateDirectory(DataPath);
            Restart();
        }

        /// <summary>A new start of the player on the same data folder.</summary>
        public static void Restart()
        {
            Host.Quiet = Environment.GetEnvironmentVariable("TEST_VERBOSE") == null;
            Application.persistentDataPath = DataPath;
            Host.Reset();
            SetStatic(typeof(Purchaser), "m_StoreController", null);
            SetStatic(typeof(Purchaser), "m_StoreExtensionProvider", null);
            Purchaser.kProducts.Clear();
            Scenes.Register();
        }

        private static void SetStatic(Type type, string field, object value) =>
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);

        /// <summary>Starts at the loading scene and runs until the pad screen has had its first frames.</summary>
        public static void StartToPadScreen()
        {
            Host.Start(0);
            Until(() => Host.CurrentScene == 1);
            Frames(3);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Host.Frame(FRAME);
        }

        public static void Seconds(float seconds) => Frames((int)Math.Ceiling(seconds / FRAME));

        /// <summary>Runs frames in real time until the condition holds, so threads, writes and downloads get theirs.</summary>
        public static void Until(Func<bool> condition, double timeoutSeconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Host.Frame(FRAME);
                Thread.Sleep(5);
            }
        }

        public static GameObject Find(string path) => Host.Find(path) ?? throw new Xunit.Sdk.XunitException("no object at " + path);

        public static T Get<T>(string path) => Find(path).GetComponent<T>();

        public static void Tap(string path)
        {
            Host.Pointer(Find(path), true);
            Host.Pointer(Find(path), false);
        }

        public static void Click(string path) => Get<UnityEngine.UI.Button>(path).onClick.Invoke();

        public static bool Printed(string text) => Host.Printed.Any(line => line != null && line.Contains(text));

        public static void ClearPrinted()
        {
            while (Host.Printed.TryDequeue(out _)) { }
        }
    }
}
