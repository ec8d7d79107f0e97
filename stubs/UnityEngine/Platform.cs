// Stand-in for the Unity engine (not Unity itself): application paths, player preferences, JSON,
// assets, input, screen and the WWW request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static string productName { get; internal set; } = "VentSim";

        /// <summary>The StreamingAssets folder beside the running assemblies.</summary>
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public static string persistentDataPath
        {
            get
            {
                // Resolves beside the running assemblies and creates the folder on first read,
                // where Unity uses a per-user folder.
                string path = Path.Combine(AppContext.BaseDirectory, "PersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// The stack trace handed to subscribers is always empty in this stub, where Unity supplies
        /// one.
        /// </summary>
        internal static void RaiseLog(string text, LogType type) { logMessageReceived?.Invoke(text, "", type); }
    }

    /// <summary>String preferences kept in a JSON file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return s_values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
        /// <summary>
        /// SetString and DeleteAll write the file at once, where Unity keeps changes in memory
        /// until Save or quit.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
    }

    /// <summary>Public fields to and from JSON.</summary>
    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json also reads and writes public properties and leaves non-public fields
        /// out, unlike Unity's JsonUtility, which handles serializable fields only.
        /// </summary>
        static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, s_options); }
        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), s_options); }
    }

    public class TextAsset : Object
    {
        readonly string m_text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_text = text; }
        public string text { get { return m_text; } }
    }

    public class Sprite : Object { }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public static class Resources
    {
        /// <summary>Every loaded object of the type, inactive ones too.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Engine.Find(typeof(T), false).Cast<T>().ToArray(); }
    }

    /// <summary>Input as the host sets it; key-down and the wheel last one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        internal static bool s_mouse0;
        internal static float s_scroll;

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        /// <summary>
        /// Only button 0 can be down in this stub; Unity also reports the other mouse buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && s_mouse0; }
        /// <summary>
        /// Any other axis name gives 0 here, where Unity reads the configured axis and throws for
        /// an unknown name.
        /// </summary>
        public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? s_scroll : 0; }

        internal static void SetKey(KeyCode key, bool held)
        {
            if (held && s_held.Add(key)) s_down.Add(key);
            if (!held) s_held.Remove(key);
        }

        internal static void EndFrame() { s_down.Clear(); s_scroll = 0; }

        internal static void Reset()
        {
            s_held.Clear();
            s_down.Clear();
            s_mouse0 = false;
            s_scroll = 0;
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        internal static Resolution[] s_resolutions;

        public static int width { get; internal set; }
        public static int height { get; internal set; }
        public static bool fullScreen { get; set; }

        /// <summary>A new array on each call, as in Unity.</summary>
        public static Resolution[] resolutions { get { return (Resolution[])s_resolutions.Clone(); } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The size changes at once here; Unity applies a new resolution at the end of the
            // frame.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void Reset()
        {
            width = 1920;
            height = 1080;
            fullScreen = false;
            s_resolutions = new[] { new Resolution(1280, 720), new Resolution(1920, 1080) };
        }

        static Screen() { Reset(); }
    }

    /// <summary>
    /// file: URLs read the file; http(s): URLs are fetched with HttpClient. The environment variable
    /// WWW_URL_MAP ("prefix=replacement;…") points URL prefixes at other hosts, e.g. this machine.
    /// </summary>
    public class WWW
    {
        static readonly HttpClient s_client = new HttpClient();
        readonly Task m_task;
        byte[] m_bytes = new byte[0];

        public string error { get; private set; }
        public bool isDone { get { return m_task == null || m_task.IsCompleted; } }
        public string text { get { return isDone ? Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF') : ""; } }
        public int bytesDownloaded { get { return isDone ? m_bytes.Length : 0; } }

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                string path = "/" + url.Substring(5).TrimStart('/');
                if (File.Exists(path)) m_bytes = File.ReadAllBytes(path);
                else error = "Couldn't open file " + path;
                return;
            }
            m_task = Fetch(MapUrl(url), postData, headers);
        }

        static string MapUrl(string url)
        {
            string map = Environment.GetEnvironmentVariable("WWW_URL_MAP") ?? "";
            foreach (string entry in map.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = entry.Split('=', 2);
                if (pair.Length == 2 && url.StartsWith(pair[0])) return pair[1] + url.Substring(pair[0].Length);
            }
            return url;
        }

        async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                HttpResponseMessage response = await s_client.SendAsync(request).ConfigureAwait(false);
                byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                m_bytes = body;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }
    }
}
