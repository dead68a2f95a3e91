/*
 * Extension and static helpers for creating, finding and destroying GameObjects in the hierarchy.
 * The AddChild overloads all end in one that instantiates a prefab and parents it, with the path
 * variants loading the prefab from Resources first. FindOrAddChild combines a descendant search
 * with that creation. DestoryChildren relies on FindChildren taking a snapshot of the direct
 * children before destroying them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// GameObjectの階層操作
/// </summary>
public static class GameObjectUtility
{
    /// <summary>
    /// Resourcesのプレハブを親の子として生成する
    /// </summary>
    public static GameObject AddChild(this GameObject parent, string path, bool worldPositionStays = false)
    {
        return AddChild(parent, Resources.Load(path), worldPositionStays);
    }

    public static GameObject AddChild(this GameObject parent, Object prefab, bool worldPositionStays = false)
    {
        GameObject go = (GameObject)Object.Instantiate(prefab);
        // Renaming to the prefab's name drops the "(Clone)" suffix that Instantiate adds, so name
        // lookups such as FindChild match it.
        go.name = prefab.name;
        // A null parent leaves the new object at the scene root.
        if (parent != null) {
            go.transform.SetParent(parent.transform, worldPositionStays);
        }
        return go;
    }

    public static GameObject AddChild(string name, GameObject parent, string path, bool worldPositionStays)
    {
        GameObject go = AddChild(parent, path, worldPositionStays);
        go.name = name;
        return go;
    }

    public static GameObject FindOrAddChild(string name, GameObject parent, string path, bool worldPositionStays)
    {
        return FindChild(name, parent) ?? AddChild(name, parent, path, worldPositionStays);
    }

    /// <summary>
    /// 子孫から名前で探す。無ければnull
    /// </summary>
    public static GameObject FindChild(string name, GameObject parent)
    {
        // The search is breadth-first over all descendants, so the shallowest match wins and the
        // parent itself is never compared.
        var queue = new Queue<Transform>();
        queue.Enqueue(parent.transform);
        while (queue.Count > 0) {
            foreach (Transform child in queue.Dequeue()) {
                if (child.name == name) {
                    return child.gameObject;
                }
                queue.Enqueue(child);
            }
        }
        // Reached only when no descendant has that exact name; Transform.Find also reads a name
        // containing '/' as a path below the parent.
        Transform found = parent.transform.Find(name);
        return found == null ? null : found.gameObject;
    }

    /// <summary>
    /// 最初の子
    /// </summary>
    public static GameObject FindChild(this GameObject parent)
    {
        return parent.transform.childCount == 0 ? null : parent.transform.GetChild(0).gameObject;
    }

    /// <summary>
    /// 直下の子(非アクティブも含む)
    /// </summary>
    public static List<GameObject> FindChildren(this GameObject parent)
    {
        // Collected into a new list so callers can destroy or reparent children while iterating
        // over it.
        var children = new List<GameObject>();
        if (parent == null) {
            return children;
        }
        foreach (Transform child in parent.transform) {
            children.Add(child.gameObject);
        }
        return children;
    }

    public static List<GameObject> FindChildrenWithTag(string tag, GameObject parent)
    {
        var found = new List<GameObject>();
        if (parent == null) {
            return found;
        }
        foreach (Transform child in parent.transform) {
            if (child.CompareTag(tag)) {
                found.Add(child.gameObject);
            }
            // Recurses depth-first, adding a match before any matching descendants of it.
            found.AddRange(FindChildrenWithTag(tag, child.gameObject));
        }
        return found;
    }

    public static GameObject FindParent(this GameObject go)
    {
        return go.transform.parent == null ? null : go.transform.parent.gameObject;
    }

    public static void Destroy(GameObject go)
    {
        if (go != null) {
            Object.Destroy(go);
        }
    }

    /// <summary>
    /// そのタグまたは名前を持つ全てのオブジェクトを破棄する
    /// </summary>
    public static void Destroy(string tagOrName)
    {
        // FindObjectsOfType returns only active objects, so inactive ones with that tag or name
        // are not destroyed.
        foreach (GameObject go in Object.FindObjectsOfType<GameObject>()) {
            if (go.CompareTag(tagOrName) || go.name == tagOrName) {
                Object.Destroy(go);
            }
        }
    }

    /// <summary>
    /// 子をすぐに破棄する(同じフレームで作り直せるように)
    /// </summary>
    public static void DestoryChildren(GameObject parent)
    {
        foreach (GameObject child in FindChildren(parent)) {
            Object.DestroyImmediate(child);
        }
    }

    /// <summary>
    /// スプライトの表示・非表示
    /// </summary>
    public static void ActiveSprite(GameObject[] gos, bool on)
    {
        foreach (GameObject go in gos) {
            // Passing true also includes components on inactive children.
            foreach (Image image in go.GetComponentsInChildren<Image>(true)) {
                image.enabled = on;
            }
            foreach (SpriteRenderer sprite in go.GetComponentsInChildren<SpriteRenderer>(true)) {
                sprite.enabled = on;
            }
        }
    }
}
