using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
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

        /// <summary>The folder the web stand-in answers from: WebRoot/HOST/PATH for http://HOST/PATH.</summary>
        public static readonly string WebRoot = Path.Combine(Path.GetTempPath(), "padsampler-web-" + Environment.ProcessId);
        private static readonly Process webHost;

        /// <summary>Every remote address of the tests goes to the web stand-in, started once for the run.</summary>
        static Player()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Scenes.Register();
            string script = Path.GetFullPath(Path.Combine(Application.streamingAssetsPath, "../../../../stubs/webhost.py"));
            webHost = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" " + port + " \"" + WebRoot + "\"") { UseShellExecute = false });
            AppDomain.CurrentDomain.ProcessExit += (s, e) => webHost.Kill();
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
            for (int i = 0; i < 100 && !Listening(port); i++) Thread.Sleep(50);
        }

        private static bool Listening(int port)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", port);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>Serves the bytes at http://HOST/PATH.</summary>
        public static void Serve(string hostAndPath, byte[] content)
        {
            string file = Path.Combine(WebRoot, hostAndPath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);
        }

        /// <summary>A zip of the named sample files, made from a shipped sample.</summary>
        public static byte[] SampleZip(params string[] names)
        {
            byte[] wav = File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "PresetsData", "dh_shot_1.wav"));
            using var zip = new Ionic.Zip.ZipFile();
            foreach (string name in names) zip.AddEntry(name, wav);
            var stream = new MemoryStream();
            zip.Save(stream);
            return stream.ToArray();
        }

        /// <summary>A new player on an empty data folder.</summary>
        public static void Fresh()
        {
            foreach (string dir in new[] { DataPath, WebRoot })
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                Directory.CreateDirectory(dir);
            }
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
            SetStatic(typeof(launchpadunity.Assets.Scripts.View.ViewController), "lastTimeInterstitialShowed", DateTime.Now - TimeSpan.FromDays(100500));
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

        /// <summary>A number the audio stand-in shows, the first group of the pattern.</summary>
        public static float Audio(string pattern)
        {
            Match m = Regex.Match(FMOD.Mixer.Describe(), pattern);
            Assert.True(m.Success, pattern + " in\n" + FMOD.Mixer.Describe());
            return float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static float MasterVolume() => Audio(@"masterChannelGroup: volume ([\d.E-]+)");

        public static bool Printed(string text) => Host.Printed.Any(line => line != null && line.Contains(text));

        public static void ClearPrinted()
        {
            while (Host.Printed.TryDequeue(out _)) { }
        }
    }
}
