// Stand-in for UnityEngine's services: Time, Input, Screen, Application (paths from settings), PlayerPrefs (a file in
// the persistent data folder), Debug, Resources, yield instructions, WWW over file:// and http, GUI labels and
// RectTransformUtility.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// No time scale exists here, so this always equals deltaTime; in Unity they differ when
        /// Time.timeScale is not 1.
        /// </summary>
        public static float unscaledDeltaTime => deltaTime;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            time = 0;
            deltaTime = 0;
            frameCount = 0;
        }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static bool simulateMouseWithTouches { get; set; }
        public static bool Touching { get; set; }

        /// <summary>
        /// Only button 0 can read as held, driven by the Touching flag; Unity reports every mouse
        /// button.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && Touching;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        /// <summary>The key goes down in the next frame.</summary>
        public static void PressKey(KeyCode key) => keysDown.Add(key);

        internal static void EndFrame() => keysDown.Clear();

        internal static void Reset()
        {
            keysDown.Clear();
            Touching = false;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes, whatever the display, unlike Unity, which reports the real screen.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
        public static int sleepTimeout { get; set; }
    }

    public static class Application
    {
        private static string dataPath;

        /// <summary>From the PERSISTENT_DATA_PATH setting; by default ~/.local/share/padsampler.</summary>
        public static string persistentDataPath
        {
            get => dataPath ??= Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") is string s && s.Length > 0
                ? Path.GetFullPath(s)
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "padsampler");
            set
            {
                dataPath = value;
                PlayerPrefs.Reload();
            }
        }

        public static string streamingAssetsPath { get; set; } = "StreamingAssets";
        public static string resourcesPath { get; set; } = "Resources";
        /// <summary>
        /// Always LinuxPlayer, whatever system is running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// Prints the address instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) => Host.Print("open url: " + url);
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static readonly object sync = new object();

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        internal static void Reload()
        {
            lock (sync)
            {
                values = null;
            }
        }

        private static Dictionary<string, object> Values()
        {
            if (values != null) return values;
            values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return values;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Uri.UnescapeDataString(parts[1]);
                string value = Uri.UnescapeDataString(parts[2]);
                values[key] = parts[0] switch
                {
                    "i" => int.Parse(value, CultureInfo.InvariantCulture),
                    "f" => float.Parse(value, CultureInfo.InvariantCulture),
                    _ => (object)value,
                };
            }
            return values;
        }

        /// <summary>A null key reaches the native store as an empty string.</summary>
        private static T Get<T>(string key, T defaultValue)
        {
            lock (sync)
            {
                return Values().TryGetValue(key ?? string.Empty, out object v) && v is T t ? t : defaultValue;
            }
        }

        private static void Set(string key, object value)
        {
            lock (sync)
            {
                Values()[key ?? string.Empty] = value;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);

        public static bool HasKey(string key)
        {
            lock (sync)
            {
                return Values().ContainsKey(key);
            }
        }

        public static void Save()
        {
            lock (sync)
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllLines(FilePath, Values().Select(p =>
                    (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(p.Key) + "\t" +
                    Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Host.Print(message?.ToString());
        public static void LogError(object message) => Host.Print("ERROR: " + message);
        public static void LogException(Exception e) => Host.Print("EXCEPTION: " + e);
    }

    public class YieldInstruction
    {
        internal virtual bool Done => true;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone => true;
        internal override bool Done => isDone;
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>A TextAsset from NAME.json or NAME.txt, an AudioClip from NAME.wav, in the Resources folder.</summary>
        public static Object Load(string name)
        {
            foreach (string ext in new[] { ".json", ".txt" })
            {
                string path = Path.Combine(Application.resourcesPath, name + ext);
                if (File.Exists(path)) return new TextAsset { name = name, text = File.ReadAllText(path) };
            }
            string wav = Path.Combine(Application.resourcesPath, name + ".wav");
            return File.Exists(wav) ? AudioClip.FromWav(name, File.ReadAllBytes(wav)) : null;
        }

        /// <summary>
        /// Loads at once and is done on return, where Unity's request completes over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string name) => new ResourceRequest { asset = Load(name) };
    }

    /// <summary>One download over file:// or http (HttpClient, which follows the http_proxy setting).</summary>
    internal sealed class Download
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        private long received, total = -1;
        public volatile bool done;
        public byte[] bytes = new byte[0];
        public string error;
        public long code;

        public Download(string url)
        {
            Task.Run(() => Run(url));
        }

        public float Progress => done ? 1f : total > 0 ? (float)Interlocked.Read(ref received) / total : 0f;

        private async Task Run(string url)
        {
            try
            {
                if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    string path = Uri.UnescapeDataString(url.Substring("file://".Length));
                    while (path.StartsWith("//")) path = path.Substring(1);
                    bytes = File.ReadAllBytes(path);
                    code = 200;
                    return;
                }
                using HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                code = (long)response.StatusCode;
                total = response.Content.Headers.ContentLength ?? -1;
                var buffer = new MemoryStream();
                using (Stream stream = await response.Content.ReadAsStreamAsync())
                {
                    var chunk = new byte[16384];
                    int n;
                    while ((n = await stream.ReadAsync(chunk, 0, chunk.Length)) > 0)
                    {
                        buffer.Write(chunk, 0, n);
                        Interlocked.Add(ref received, n);
                    }
                }
                if (!response.IsSuccessStatusCode)
                {
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    return;
                }
                bytes = buffer.ToArray();
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
            }
            finally
            {
                done = true;
            }
        }
    }

    public class WWW : YieldInstruction, IDisposable
    {
        private readonly Download download;
        private readonly string url;

        public WWW(string url)
        {
            this.url = url;
            download = new Download(url);
        }

        internal override bool Done => download.done;
        public bool isDone => download.done;
        public float progress => download.Progress;
        public string error => download.done ? download.error : null;
        public byte[] bytes => download.done ? download.bytes : new byte[0];
        public int bytesDownloaded => bytes.Length;
        public string text => System.Text.Encoding.UTF8.GetString(bytes);

        public AudioClip GetAudioClip() => GetAudioClip(false, false);

        /// <summary>
        /// Both flags are ignored and the bytes are always decoded as WAV, whatever the file type.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream) =>
            AudioClip.FromWav(Path.GetFileNameWithoutExtension(Uri.UnescapeDataString(url)), bytes);

        /// <summary>
        /// Does nothing; Unity's Dispose aborts a download still running, while here the download
        /// goes on.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Pivot and pixels per unit are ignored and the sprite keeps no texture, only a name.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { name = texture.name + " " + rect.width + "x" + rect.height };
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            name = "texture";
        }

        public int width { get; private set; }
        public int height { get; private set; }

        /// <summary>Reads the size from a PNG header.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the PNG size is read and no pixels are decoded; Unity also loads JPG data and
            // fills the texture.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public void SetFloat(string property, float value) => properties[property] = value;
        public float GetFloat(string property) => properties.TryGetValue(property, out object v) && v is float f ? f : 0f;
        public void SetVector(string property, Vector2 value) => properties[property] = value;
        public void SetColor(string property, Color value) => properties[property] = value;

        public override string ToString() => name + " " + string.Join(" ", properties.Select(p => p.Key + "=" + p.Value));
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Always null, unlike Unity, which returns the enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => null;
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        internal static readonly List<string> labels = new List<string>();

        /// <summary>
        /// Nothing is drawn; only the text is recorded, and the rect and style are ignored.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => labels.Add(text);
    }

    /// <summary>Screen and world points are the same; a local point is the point less the rect's position.</summary>
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = (Vector3)screenPoint - rect.position;
            return true;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = screenPoint;
            return true;
        }
    }
}
