// Stand-ins for what Unity draws, plays, animates or simulates: Canvas, Camera, renderers, particles,
// Animator, audio, 2D physics and input. They keep the state the game sets and read it back; nothing is
// drawn or played. An Animator state lasts one second of game time; Physics2D only answers overlap and ray
// tests; Input is the one pointer that the host's drag presses, moves and releases.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Nothing here reaches a device: Physics2D searches GameObject's live list, Animator times
    /// states by Time.time, and Input changes only through Set and EndFrame.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public float planeDistance { get; set; } = 100f;
        public bool overrideSorting { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                // the scene's camera is found by its tag, under the missing-object rule like any other Find
                var go = GameObject.FindGameObjectWithTag("MainCamera");
                return go != null ? go.GetComponent<Camera>() : null;
            }
        }
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; } = true;
        public Color backgroundColor { get; set; }
        public float depth { get; set; }
        /// <summary>
        /// Returns the point unchanged, whereas Unity converts between screen pixels and world
        /// units through the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p) { return p; }
        public Vector3 WorldToScreenPoint(Vector3 p) { return p; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        public Material[] materials { get; set; } = new Material[0];
        public bool useLightProbes { get; set; }
        public bool receiveShadows { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        readonly Dictionary<int, Vector3> positions = new Dictionary<int, Vector3>();
        public int positionCount { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) { return positions.TryGetValue(index, out var p) ? p : Vector3.zero; }
        /// <summary>
        /// Width and colour calls do nothing here, unlike Unity, which applies them to the line.
        /// </summary>
        public void SetWidth(float start, float end) { }
        public void SetColors(Color start, Color end) { }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public Color startColor { get; set; } = Color.white;
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear() { }
        /// <summary>
        /// True exactly while playing; Unity reports alive while particles remain, and its Clear,
        /// empty here, removes them.
        /// </summary>
        public bool IsAlive() { return isPlaying; }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float normalizedTime { get; internal set; }
        /// <summary>
        /// Always one second, whereas Unity gives the playing clip's length.
        /// </summary>
        public float length { get { return 1f; } }
        public bool IsName(string name) { return state != null && (state == name || "Base Layer." + state == name); }
    }

    public class Animator : Behaviour
    {
        string state;
        float startedAt;
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed { get; set; } = 1f;
        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { state = stateName; startedAt = Time.time - normalizedTime; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            float t = (Time.time - startedAt) * speed;
            return new AnimatorStateInfo { state = t < 1f ? state : null, normalizedTime = t };
        }
        public void SetTrigger(string name) { parameters[name] = true; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public bool GetBool(string name) { return parameters.TryGetValue(name, out var v) && (bool)v; }
    }

    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        public bool Play() { isPlaying = true; return true; }
        public bool Play(string name) { return Play(); }
        public void Stop() { isPlaying = false; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool isPlaying { get; private set; }
        public float time { get; set; }
        /// <summary>
        /// isPlaying stays true until Stop or Pause, whereas Unity clears it when a non-looping
        /// clip ends; PlayDelayed ignores its delay.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void PlayDelayed(float delay) { Play(); }
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
    }

    public class AudioListener : Behaviour { public static float volume { get; set; } = 1f; }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        internal Vector2 Center { get { return new Vector2(transform.position.x + offset.x * transform.lossyScale.x, transform.position.y + offset.y * transform.lossyScale.y); } }
        internal virtual bool Contains(Vector2 p) { return false; }
    }
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; }
        internal override bool Contains(Vector2 p)
        {
            var c = Center;
            return Math.Abs(p.x - c.x) <= size.x * Math.Abs(transform.lossyScale.x) / 2 && Math.Abs(p.y - c.y) <= size.y * Math.Abs(transform.lossyScale.y) / 2;
        }
    }
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; }
        /// <summary>
        /// Scales by the x scale only, while Unity scales the radius by the larger of the absolute
        /// x and y scales.
        /// </summary>
        internal override bool Contains(Vector2 p) { return Vector2.Distance(p, Center) <= radius * Math.Abs(transform.lossyScale.x); }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    /// <summary>
    /// Overlap and ray tests over the enabled Collider2Ds of active objects (box size and offset, circle
    /// radius, scaled, at the object's world position), layer masks honoured. Where colliders overlap,
    /// the one deepest in the hierarchy (drawn over the others) answers. No dynamics.
    /// </summary>
    public static class Physics2D
    {
        const int AllLayers = -1;

        static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            return GameObject.live.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.GetComponents<Collider2D>()).Where(c => c.enabled)
                .OrderByDescending(c => { int depth = 0; for (var t = c.transform; t != null; t = t.parent) depth++; return depth; });
        }

        public static Collider2D OverlapPoint(Vector2 point) { return OverlapPoint(point, AllLayers); }
        public static Collider2D OverlapPoint(Vector2 point, int layerMask) { return Colliders(layerMask).FirstOrDefault(c => c.Contains(point)); }

        /// <summary>The first collider met walking from origin along direction, in steps of one unit, up to distance.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var colliders = Colliders(layerMask).ToList();
            // Only points one step of direction apart are tested, whereas Unity's cast checks the
            // whole segment.
            for (float d = 0; d <= distance && colliders.Count > 0; d += 1f)
            {
                var hit = colliders.FirstOrDefault(c => c.Contains(origin + direction * d));
                if (hit != null) return new RaycastHit2D { collider = hit };
            }
            return new RaycastHit2D();
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch { public Vector2 position { get; set; } public TouchPhase phase { get; set; } public int fingerId { get; set; } }

    public enum KeyCode { None = 0, Escape = 27 }

    /// <summary>
    /// No device: the Player's taps go through the EventSystem, and its drags (EngineHost.Drag) press, move
    /// and release the one pointer here, which reads as the mouse and as one touch while pressed.
    /// </summary>
    public static class Input
    {
        static bool pressed, pressedLastFrame;
        public static Vector3 mousePosition { get; private set; }
        public static int touchCount { get { return pressed ? 1 : 0; } }
        public static bool multiTouchEnabled { get; set; }
        /// <summary>
        /// Phase is always Began and fingerId 0 here, while Unity reports each touch's changing
        /// phase.
        /// </summary>
        public static Touch GetTouch(int index) { if (index >= touchCount) throw new ArgumentOutOfRangeException(nameof(index)); return new Touch { position = mousePosition }; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && pressed && !pressedLastFrame; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !pressed && pressedLastFrame; }
        public static bool GetMouseButton(int button) { return button == 0 && pressed; }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetKey(KeyCode key) { return false; }

        internal static void Set(Vector3 position, bool down) { mousePosition = position; pressed = down; }
        internal static void EndFrame() { pressedLastFrame = pressed; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
