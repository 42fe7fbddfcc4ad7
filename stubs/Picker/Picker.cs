// Stand-in for the Picker scroll-picker asset (namespace Picker): a list of items under a content transform; ScrollTo selects one and raises the select event.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Picker
{
    public class PickerItem : MonoBehaviour { }

    public class PickerScrollRect : MonoBehaviour
    {
        [Serializable] public class SelectItemEvent : UnityEvent<GameObject> { }
        [Serializable] public class ScrollEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public SelectItemEvent onSelectItem = new SelectItemEvent();
        public ScrollEvent onValueChanged = new ScrollEvent();

        private PickerItem _selected;
        private Vector2 _normalizedPosition = new Vector2(0f, 1f);

        public PickerItem selectedItem { get { return _selected; } }

        public void ScrollTo(PickerItem item, bool immediate)
        {
            if (item == null) return;
            Transform parent = content != null ? content : item.transform.parent;
            int index = 0, count = 0;
            if (parent != null)
            {
                for (int i = 0; i < parent.childCount; i++)
                {
                    Transform c = parent.GetChild(i);
                    if (!c.gameObject.activeSelf) continue;
                    if (c == item.transform) index = count;
                    count++;
                }
            }
            Vector2 pos = new Vector2(0f, count > 1 ? 1f - index / (float)(count - 1) : 1f);
            bool moved = pos != _normalizedPosition;
            _normalizedPosition = pos;
            _selected = item;
            if (moved && onValueChanged != null) onValueChanged.Invoke(pos);
            if (onSelectItem != null) onSelectItem.Invoke(item.gameObject);
        }
    }
}
