// Stand-in for Unity's Resources and the engine assets that are not written (scenes, prefabs, sprites,
// clips). Missing-art rule: Load of an asset that is not there gives a blank placeholder of the asked type,
// named after the last path segment; a placeholder GameObject (a prefab) carries the game's MonoBehaviour
// class named like the segment (trailing digits dropped), when there is one. A component on a placeholder
// gets its null serialized references filled with blank child placeholders named after the field.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class Resources
    {
        static GameObject prefabRoot;
        static System.Collections.Generic.Dictionary<string, Type> scripts;
        static readonly System.Collections.Generic.Dictionary<(string, Type), Object> loaded = new System.Collections.Generic.Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path) { return Load(path, typeof(GameObject)); }
        /// <summary>Missing art: the folder or sheet holds one blank placeholder named after the last path segment.</summary>
        public static T[] LoadAll<T>(string path) where T : Object { return new[] { Load<T>(path) }; }
        public static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue((path, type), out var cached) && cached != null) return cached;
            return loaded[(path, type)] = MakeAsset(path, type);
        }

        static Object MakeAsset(string path, Type type)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(GameObject) || type == typeof(Object)) return MakePrefab(name);
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        /// <summary>A blank prefab: inactive under a hidden root so that Instantiate makes the live copies.</summary>
        static GameObject MakePrefab(string name)
        {
            if (prefabRoot == null) { prefabRoot = new GameObject("(prefabs)"); prefabRoot.SetActive(false); GameObject.live.Remove(prefabRoot); }
            var prefab = new GameObject(name, typeof(RectTransform)) { isPlaceholder = true };
            GameObject.live.Remove(prefab);
            prefab.transform.SetParentRaw(prefabRoot.transform);
            var script = FindScript(Regex.Replace(name, "[0-9]+$", ""));
            if (script != null) prefab.AddComponent(script);
            return prefab;
        }

        internal static Type FindScript(string className)
        {
            if (scripts == null)
            {
                // as the player does, every assembly beside the program is loaded, so the game's scripts are found
                foreach (var file in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                    try { Assembly.LoadFrom(file); } catch (Exception e) when (e is BadImageFormatException || e is System.IO.IOException) { }
                scripts = new System.Collections.Generic.Dictionary<string, Type>();
                foreach (var t in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType))
                    scripts.TryAdd(t.Name, t);
            }
            return scripts.TryGetValue(className, out var script) ? script : null;
        }

        internal static void FillSerializedReferences(Component c)
        {
            if (!c.gameObject.isPlaceholder || c is Transform) return;
            for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)) || f.GetValue(c) != null) continue;
                    if (f.FieldType == typeof(GameObject))
                        f.SetValue(c, c.transform.Find(f.Name).gameObject);
                    else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                        f.SetValue(c, c.transform.Find(f.Name).gameObject.GetComponent(f.FieldType));
                    else if (f.FieldType.IsArray)
                        f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (f.FieldType == typeof(string))
                        f.SetValue(c, "");
                    else if (typeof(IList).IsAssignableFrom(f.FieldType) && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
                        f.SetValue(c, Activator.CreateInstance(f.FieldType));
                }
        }
    }
}

namespace UnityEngine
{
    /// <summary>Engine asset stand-ins: blank, with the name they were loaded by.</summary>
    public class Sprite : Object { }
    public class Material : Object { public Color color { get; set; } }
    public class Font : Object { }
    public class TextAsset : Object { public string text { get; set; } = ""; public byte[] bytes { get; set; } = new byte[0]; }
    public class Texture : Object { public int width { get; set; } public int height { get; set; } }
    public class Texture2D : Texture { }
    public class AudioClip : Object { public float length { get; set; } }
}

namespace UnityEngine
{
    public class AsyncOperation : CustomYieldInstruction
    {
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public override bool keepWaiting { get { return false; } }
    }

    public class AssetBundleCreateRequest : AsyncOperation { public AssetBundle assetBundle { get; internal set; } }

    /// <summary>
    /// Missing-art rule for asset bundles: a bundle file that is not there loads as a blank bundle, and each
    /// asset asked of it is a blank placeholder named after the asset.
    /// </summary>
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) { return new AssetBundle { name = System.IO.Path.GetFileName(path) }; }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) }; }
        public T LoadAsset<T>(string assetName) where T : Object { return (T)LoadAsset(assetName, typeof(T)); }
        public Object LoadAsset(string assetName, Type type) { return Resources.Load(name + "/" + assetName, type); }
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public static class GUIUtility
    {
        /// <summary>The clipboard of this machine is not reached; the copied text is kept here.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}
