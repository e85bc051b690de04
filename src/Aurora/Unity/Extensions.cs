using UnityEngine;

namespace Aurora.Unity
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Returns the first component of type T, adding one only when there is none.
        /// </summary>
        public static T GetOrAddComponent<T>(this GameObject target) where T : Component
        {
            T result = target.GetComponent<T>();
            return result != null ? result : target.AddComponent<T>();
        }
    }
}

namespace Aurora.Unity
{
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public static class ScrollRectExtensions
    {
        /// <summary>
        /// Scrolls the content so the selected object, if it lies under the content, is inside the
        /// viewport with margin to spare above and below. Returns whether it scrolled.
        /// </summary>
        public static bool TryFocusOnSelected(this ScrollRect scrollRect, double margin)
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (selected == null || !selected.transform.IsChildOf(scrollRect.content) || !(selected.transform is RectTransform target))
                return false;

            RectTransform viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
            Rect view = viewport.rect;
            Vector3 local = viewport.InverseTransformPoint(target.position);
            float top = local.y + target.rect.height * (1 - target.pivot.y) + (float)margin;
            float bottom = local.y - target.rect.height * target.pivot.y - (float)margin;

            float shift = top > view.yMax ? view.yMax - top : bottom < view.yMin ? view.yMin - bottom : 0f;
            if (shift == 0f)
                return false;
            scrollRect.content.anchoredPosition += new Vector2(0, shift);
            return true;
        }
    }
}
