// Stand-in for the engine's Resources folder, TextAsset and PlayerPrefs: files under Resources/ in the build output, prefs in a file in persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        internal TextAsset(byte[] data) { this.data = data; }

        public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
    }

    /// <summary>
    /// Assets by path under AppContext.BaseDirectory/Resources (no extension in the path). A .json/.txt/.bytes file loads as a
    /// TextAsset; a .json file loads as a ScriptableObject of the class it names in a top-level "$type" field, else of the
    /// ScriptableObject type asked for, or as another engine asset asked for (an AudioClip) with the fields it gives. An asset
    /// loads once; later loads return the same object. In the JSON, a string in place of an engine-object field is the path of
    /// that asset (JsonUtility).
    /// </summary>
    public static class Resources
    {
        static readonly string[] textExtensions = { ".json", ".txt", ".bytes" };
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir))
                return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Where(f => textExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => LoadFile(f, systemTypeInstance))
                .Where(o => o != null)
                .ToArray();
        }

        internal static Object Load(string path, Type type)
        {
            foreach (string ext in textExtensions)
            {
                string file = Path.Combine(Root, path + ext);
                if (File.Exists(file))
                {
                    Object asset = LoadFile(file, type);
                    if (asset != null)
                        return asset;
                }
            }
            return null;
        }

        static Object LoadFile(string file, Type type)
        {
            Type assetType = Path.GetExtension(file).ToLowerInvariant() == ".json" && type != typeof(TextAsset) ? AssetClass(file, type) : null;
            if (assetType == null && type.IsAssignableFrom(typeof(TextAsset)))
                assetType = typeof(TextAsset);
            if (assetType == null)
                return null;
            // One file is one asset of its class, whatever base type the caller asks for.
            string key = Path.GetFullPath(file) + "|" + assetType.FullName;
            if (loaded.TryGetValue(key, out Object cached))
                return cached;
            byte[] data = File.ReadAllBytes(file);
            Object asset;
            if (assetType == typeof(TextAsset))
            {
                asset = new TextAsset(data);
            }
            else
            {
                asset = (Object)Activator.CreateInstance(assetType, true);
                Serializer.FillNulls(asset);
                JsonUtility.FromJsonOverwrite(new TextAsset(data).text, asset);
                if (asset is ScriptableObject so)
                    Engine.SendScriptableObjectMessages(so);
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            loaded[key] = asset;
            return asset;
        }

        // The asset class of a JSON file: the ScriptableObject it names in "$type", else the type asked for; null if that is no loadable asset of that type.
        static Type AssetClass(string file, Type type)
        {
            Type soType = NamedType(File.ReadAllText(file)) ?? type;
            bool asset = typeof(ScriptableObject).IsAssignableFrom(soType) || soType != typeof(Object) && typeof(Object).IsAssignableFrom(soType)
                && !typeof(Component).IsAssignableFrom(soType) && soType != typeof(GameObject) && soType != typeof(TextAsset);
            return asset && !soType.IsAbstract && type.IsAssignableFrom(soType) ? soType : null;
        }

        // The ScriptableObject class a JSON file names in "$type", if any.
        static Type NamedType(string json)
        {
            try
            {
                string name = (string)(JToken.Parse(json) as JObject)?["$type"];
                if (name == null)
                    return null;
                return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null && typeof(ScriptableObject).IsAssignableFrom(t));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        internal static void Unload() => loaded.Clear();
    }

    /// <summary>Key/value prefs kept in PlayerPrefs.json in Application.persistentDataPath, written on each change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;

        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs == null)
                {
                    prefs = new Dictionary<string, object>();
                    if (System.IO.File.Exists(File))
                        foreach (var p in JObject.Parse(System.IO.File.ReadAllText(File)))
                            prefs[p.Key] = p.Value.Type == JTokenType.Integer ? (object)(int)p.Value : (string)p.Value;
                }
                return prefs;
            }
        }

        public static int GetInt(string key, int defaultValue) => Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;

        public static string GetString(string key) => Prefs.TryGetValue(key, out object v) && v is string s ? s : "";

        public static bool HasKey(string key) => Prefs.ContainsKey(key);

        public static void SetInt(string key, int value) => Set(key, value);

        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static void Save()
        {
            if (prefs != null)
                System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(prefs, Formatting.Indented));
        }

        static void Set(string key, object value)
        {
            Prefs[key] = value;
            Save();
        }

        internal static void Unload() => prefs = null;
    }
}
