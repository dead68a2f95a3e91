// Stand-in for Unity's EventSystems: a tap goes to the first active object of that name in the open
// scene and reaches its IPointerClickHandler components, unless the object tagged EventSystem is
// inactive (the game switches taps off that way).
using System;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
        public GameObject pointerPress { get; set; }
        public int clickCount { get; set; } = 1;
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        /// <summary>False while the object tagged EventSystem is there and inactive.</summary>
        public static bool TapsEnabled
        {
            get
            {
                var es = GameObject.live.FirstOrDefault(g => g.tag == "EventSystem");
                return es == null || es.activeInHierarchy;
            }
        }

        /// <summary>Taps the object as a finger would: its click handlers run; true if any did.</summary>
        public static bool Tap(GameObject target)
        {
            if (target == null || !target.activeInHierarchy || !TapsEnabled) return false;
            // as Unity's event bubbling: the tap goes to the nearest object up the hierarchy that handles it
            while (target.GetComponents<Component>().OfType<IEventSystemHandler>().FirstOrDefault() == null && target.transform.parent != null)
                target = target.transform.parent.gameObject;
            var data = new PointerEventData(current) { pointerPress = target, position = target.transform.position };
            var handlers = target.GetComponents<Component>().OfType<IEventSystemHandler>().ToList();
            foreach (var h in handlers.OfType<IPointerDownHandler>()) Invoke(() => h.OnPointerDown(data), h);
            foreach (var h in handlers.OfType<IPointerUpHandler>()) Invoke(() => h.OnPointerUp(data), h);
            foreach (var h in handlers.OfType<IPointerClickHandler>()) Invoke(() => h.OnPointerClick(data), h);
            return handlers.Count > 0;
        }

        static void Invoke(Action a, object handler)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e, handler as Object); }
        }
    }
}
