// Stand-in for Unity's EventSystem (UnityEngine.EventSystems): current system, UI raycast and host-driven pointer routing.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public partial class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        public static EventSystem current
        {
            get { return s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null; }
            set { if (value == null) return; s_Systems.Remove(value); s_Systems.Add(value); }
        }

        GameObject m_Selected;
        /// <summary>
        /// Only stores the object; Unity's SetSelectedGameObject also sends a deselect event to the
        /// previous selection and a select event to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { m_Selected = selected; }

        /// <summary>
        /// Each newly enabled system becomes current here, because current is the last one
        /// registered; in Unity, OnEnable appends to the list and current is the first entry, so
        /// the earliest enabled system stays current.
        /// </summary>
        protected override void OnEnable() { base.OnEnable(); current = this; }
        protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }

        // The pointer is the host's mouse/touch position (Input.mousePosition).
        public bool IsPointerOverGameObject() { return HostRaycast(Input.mousePosition) != null; }

        // The GameObject of the topmost raycast-target Graphic under a screen point, or null.
        public static GameObject HostRaycast(Vector2 screenPos)
        {
            var canvases = new List<Canvas>();
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (go == null || !go.activeInHierarchy) continue;
                var c = go.GetComponent<Canvas>();
                if (c != null && c.enabled && (go.transform.parent == null || go.transform.parent.GetComponentInParent<Canvas>() == null)) canvases.Add(c);
            }
            // Stable sort: higher sortingOrder draws later, so it is on top.
            var sorted = new List<Canvas>(canvases);
            sorted.Sort((a, b) => a.sortingOrder != b.sortingOrder ? a.sortingOrder.CompareTo(b.sortingOrder) : canvases.IndexOf(a).CompareTo(canvases.IndexOf(b)));
            GameObject hit = null;
            foreach (var c in sorted)
                foreach (var g in c.GetComponentsInChildren<Graphic>())
                    if (Reachable(g.gameObject) && g.HostHitTest(screenPos, c)) hit = g.gameObject;
            return hit;
        }

        static T[] Handlers<T>(GameObject target, out GameObject owner) where T : class
        {
            for (var t = target == null ? null : target.transform; t != null; t = t.parent)
            {
                var list = new List<T>();
                foreach (var comp in t.gameObject.GetComponents<Component>())
                    if (comp is T h && (!(comp is Behaviour b) || b.enabled)) list.Add(h);
                if (list.Count > 0) { owner = t.gameObject; return list.ToArray(); }
            }
            owner = null;
            return new T[0];
        }

        static bool Reachable(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            for (var t = go.transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled)
                {
                    if (!g.blocksRaycasts) return false;
                    if (g.ignoreParentGroups) break;
                }
            }
            return true;
        }

        static PointerEventData s_Press;

        static PointerEventData NewData(GameObject target, Vector2 pos)
        {
            return new PointerEventData(current) { position = pos, pressPosition = pos, pointerEnter = target, eligibleForClick = true, clickCount = 1, clickTime = Time.time };
        }

        static Vector2 CenterOf(GameObject go)
        {
            var rt = go.transform as RectTransform;
            return rt != null ? (Vector2)rt.TransformPoint(rt.rect.center) : (Vector2)go.transform.position;
        }

        // Pointer down on a target: IPointerDownHandler of the target or its nearest parent that has one.
        public static bool HostPointerDown(GameObject target)
        {
            if (!Reachable(target)) return false;
            return PointerDown(target, CenterOf(target));
        }

        static bool PointerDown(GameObject target, Vector2 pos)
        {
            s_Press = NewData(target, pos);
            GameObject owner;
            var downs = Handlers<IPointerDownHandler>(target, out owner);
            GameObject clickOwner;
            Handlers<IPointerClickHandler>(target, out clickOwner);
            s_Press.pointerPress = owner ?? clickOwner;
            if (current != null) current.SetSelectedGameObject(s_Press.pointerPress);
            foreach (var h in downs) h.OnPointerDown(s_Press);
            return s_Press.pointerPress != null;
        }

        // Pointer up: IPointerUpHandler of the pressed object, then IPointerClickHandler when released over it; true if any ran.
        public static bool HostPointerUp(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return false;
            return PointerUp(target, CenterOf(target));
        }

        static bool PointerUp(GameObject target, Vector2 pos)
        {
            var data = s_Press ?? NewData(target, pos);
            s_Press = null;
            data.position = pos;
            GameObject owner;
            var pressed = data.pointerPress != null ? data.pointerPress : target;
            var ups = Handlers<IPointerUpHandler>(pressed, out owner);
            foreach (var h in ups) h.OnPointerUp(data);
            var clicks = Handlers<IPointerClickHandler>(target, out owner);
            if (owner == null || owner != data.pointerPress || !Reachable(target)) return ups.Length > 0;
            foreach (var h in clicks) h.OnPointerClick(data);
            return true;
        }

        // A tap (down + up) on the given object; true when a handler received it.
        public static bool HostTap(GameObject target)
        {
            if (!HostPointerDown(target)) { s_Press = null; return false; }
            return HostPointerUp(target);
        }

        // A tap at a screen point, routed to the topmost raycast target under it.
        public static bool HostTap(Vector2 screenPos)
        {
            var target = HostRaycast(screenPos);
            if (target == null) return false;
            if (!PointerDown(target, screenPos)) { s_Press = null; return false; }
            return PointerUp(target, screenPos);
        }
    }
}
