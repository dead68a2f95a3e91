// Stand-in for Unity's Resources and the engine assets that are not written (scenes, prefabs, sprites,
// clips). Missing-art rule: Load of an asset that is not there gives a blank placeholder of the asked type,
// named after the last path segment; a placeholder GameObject (a prefab) carries the game's MonoBehaviour
// class named like the segment (trailing digits dropped), when there is one. A component on a placeholder
// gets its null serialized references filled with blank child placeholders named after the field (a
// field of type Object, a prefab reference, too). Transform.Find makes a missing part on a placeholder,
// and GameObject.Find* a missing object under the open view, unless it is named (or tagged) like a prefab
// the game has loaded: that is an instance the game adds itself; nor under a tag the game's code gives its
// own objects (`line.tag = "Line"`), read from its compiled methods.
// Prefab outlines: where the game's code enumerates, counts or indexes a prefab's children, or reads their
// positions or sizes, the prefab is built from Resources/<path>.txt beside the game's assembly (copied from
// src/Resources/): one line a child, two spaces of indent a level, its name, then its components (Unity's or
// the game's), tag=, layer=, pos=x,y, size=w,h; a line named "." describes the prefab's root itself. The
// parts it builds are placeholders too, and a serialized reference named like an outlined part points at
// that part, as the prefab's own references would.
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
        /// <summary>The tags the game's code sets as constants on the objects it makes (a string loaded just before a tag setter).</summary>
        static readonly System.Collections.Generic.HashSet<string> codeTags = new System.Collections.Generic.HashSet<string>();
        static readonly System.Collections.Generic.Dictionary<(string, Type), Object> loaded = new System.Collections.Generic.Dictionary<(string, Type), Object>();
        /// <summary>The names and root tags of the prefabs made so far (prefabs stay for the life of the program).</summary>
        static readonly System.Collections.Generic.HashSet<string> prefabNames = new System.Collections.Generic.HashSet<string>(), prefabTags = new System.Collections.Generic.HashSet<string>();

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
            if (type == typeof(GameObject) || type == typeof(Object)) return MakePrefab(path, name);
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        /// <summary>A blank prefab: inactive under a hidden root so that Instantiate makes the live copies.</summary>
        static GameObject MakePrefab(string path, string name)
        {
            if (prefabRoot == null) { prefabRoot = new GameObject("(prefabs)"); prefabRoot.SetActive(false); GameObject.live.Remove(prefabRoot); }
            var prefab = new GameObject(name, typeof(RectTransform)) { isPlaceholder = true };
            GameObject.live.Remove(prefab);
            prefab.transform.SetParentRaw(prefabRoot.transform);
            string outline = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            var parents = new System.Collections.Generic.List<GameObject> { prefab };
            var parts = new System.Collections.Generic.List<(GameObject, string[])>();
            if (System.IO.File.Exists(outline))
                foreach (var line in System.IO.File.ReadAllLines(outline).Where(l => l.Trim().Length > 0))
                {
                    int depth = (line.Length - line.TrimStart(' ').Length) / 2 + 1;
                    var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (words[0] == ".") { parts.Add((prefab, words)); continue; }
                    parents.RemoveRange(depth, parents.Count - depth);
                    var part = new GameObject(words[0], parents[depth - 1].transform.GetType()) { isPlaceholder = true, isOutlined = true };
                    part.transform.SetParentRaw(parents[depth - 1].transform);
                    parents.Add(part);
                    parts.Add((part, words));
                }
            // the components come once every part stands, so a reference can point at a part outlined after it
            foreach (var (part, words) in parts)
                foreach (var word in words.Skip(1)) Outline(part, word);
            var script = FindScript(Regex.Replace(name, "[0-9]+$", ""));
            if (script != null) prefab.AddComponent(script);
            prefabNames.Add(prefab.name);
            prefabTags.Add(prefab.tag);
            return prefab;
        }

        /// <summary>One word of an outline line: tag=, layer=, pos=x,y, size=w,h (the RectTransform's or the BoxCollider2D's), or a component.</summary>
        static void Outline(GameObject part, string word)
        {
            var kv = word.Split('=');
            var xy = kv.Length > 1 && (kv[0] == "pos" || kv[0] == "size") ? kv[1].Split(',').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray() : null;
            if (kv[0] == "tag") part.tag = kv[1];
            else if (kv[0] == "layer") part.layer = int.TryParse(kv[1], out var n) ? n : LayerMask.NameToLayer(kv[1]);
            else if (kv[0] == "pos") part.transform.localPosition = new Vector3(xy[0], xy[1], 0);
            else if (kv[0] == "size" && part.GetComponents<BoxCollider2D>().FirstOrDefault() is BoxCollider2D box) box.size = new Vector2(xy[0], xy[1]);
            else if (kv[0] == "size") ((RectTransform)part.transform).sizeDelta = new Vector2(xy[0], xy[1]);
            else part.AddComponent(FindScript(word) ?? typeof(Resources).Assembly.GetTypes().First(t => t.Name == word && typeof(Component).IsAssignableFrom(t)));
        }

        /// <summary>
        /// Whether only the game makes objects of this name or tag: it has loaded a prefab of this name, or whose root
        /// has this tag (the units and markers it puts on the board), or its code sets this tag (lines).
        /// </summary>
        internal static bool IsMadeByGame(string name, string tag = null)
        {
            FindScript(""); // reads the game's code once
            return name != null && prefabNames.Contains(name) || tag != null && (prefabTags.Contains(tag) || codeTags.Contains(tag));
        }

        /// <summary>Adds the constants of `x.tag = "Line"` in the game's methods: IL ldstr (0x72) then call/callvirt (0x28/0x6F) of a tag setter.</summary>
        static void ReadCodeTags(Type type)
        {
            foreach (var m in type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Cast<MethodBase>().Concat(type.GetConstructors(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                var il = m.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
                for (int i = 0; i + 10 <= il.Length; i++)
                {
                    if (il[i] != 0x72 || il[i + 5] != 0x28 && il[i + 5] != 0x6F) continue;
                    try
                    {
                        var setter = m.Module.ResolveMethod(BitConverter.ToInt32(il, i + 6));
                        if (setter.Name == "set_tag" && setter.DeclaringType.Namespace == "UnityEngine") codeTags.Add(m.Module.ResolveString(BitConverter.ToInt32(il, i + 1)));
                    }
                    catch (Exception e) when (e is ArgumentException || e is BadImageFormatException) { }
                }
            }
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
                foreach (var t in scripts.Values.Select(t => t.Assembly).Where(a => a != typeof(Resources).Assembly).Distinct().SelectMany(a => a.GetTypes())) ReadCodeTags(t);
            }
            return scripts.TryGetValue(className, out var script) ? script : null;
        }

        /// <summary>What a serialized reference points at: the part its prefab's outline names like the field, else a blank child of that name.</summary>
        static GameObject ReferencedPart(Component c, string name)
        {
            var top = c.transform;
            while (top.parent != null && top.parent.gameObject.isPlaceholder) top = top.parent;
            return top.gameObject.Subtree().FirstOrDefault(g => g.isOutlined && g.name == name) ?? c.transform.Find(name).gameObject;
        }

        internal static void FillSerializedReferences(Component c)
        {
            if (!c.gameObject.isPlaceholder || c is Transform) return;
            for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)) || f.GetValue(c) != null) continue;
                    if (f.FieldType == typeof(GameObject) || f.FieldType == typeof(Object))
                        f.SetValue(c, ReferencedPart(c, f.Name));
                    else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                        f.SetValue(c, ReferencedPart(c, f.Name).GetComponent(f.FieldType));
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
