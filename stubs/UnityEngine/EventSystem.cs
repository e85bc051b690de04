// Stand-in for UnityEngine.EventSystems: the current selection, with OnSelect and OnDeselect sent
// to the objects' handlers; a plain UI raycast; pointer enter sent as the hovered control
// changes. Clicks come from the host, which calls IPointerClickHandler.OnPointerClick. Also the
// pad and keyboard part of StandaloneInputModule: navigation moves and submit.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 position { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
		public int depth;
		internal int sortingOrder;
	}

	public interface IEventSystemHandler { }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }
		public GameObject currentSelectedGameObject { get; private set; }
		[System.NonSerialized] GameObject hovered;

		private void OnEnable()
		{
			if (current == null)
				current = this;
		}
		private void OnDisable()
		{
			if (current == this)
				current = null;
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			if (selected == currentSelectedGameObject)
				return;
			GameObject old = currentSelectedGameObject;
			currentSelectedGameObject = selected;
			if (old != null)
				foreach (IDeselectHandler h in old.GetComponents<IDeselectHandler>())
					h.OnDeselect(new BaseEventData(this));
			if (selected != null)
				foreach (ISelectHandler h in selected.GetComponents<ISelectHandler>())
					h.OnSelect(new BaseEventData(this));
		}

		// Nothing is rendered, so this raycast is plain: it hits the active Selectables under an
		// enabled, active GraphicRaycaster (the nearest one above them) whose RectTransform rect
		// contains the position, reading world positions as screen pixels (a screen-space overlay
		// canvas). Depth is the drawing order under the raycaster; results come topmost first, by
		// the nearest Canvas's sortingOrder, then depth.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (GraphicRaycaster raycaster in FindObjectsOfType<GraphicRaycaster>())
			{
				if (!raycaster.isActiveAndEnabled)
					continue;
				Selectable[] selectables = raycaster.GetComponentsInChildren<Selectable>();
				for (int i = 0; i < selectables.Length; i++)
				{
					Selectable s = selectables[i];
					if (s.enabled && s.GetComponentInParent<GraphicRaycaster>() == raycaster && Contains(s.transform as RectTransform, eventData.position))
					{
						Canvas canvas = s.GetComponentInParent<Canvas>();
						raycastResults.Add(new RaycastResult { gameObject = s.gameObject, depth = i, sortingOrder = canvas != null ? canvas.sortingOrder : 0 });
					}
				}
			}
			raycastResults.Sort((a, b) => a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder) : b.depth.CompareTo(a.depth));
		}

		static bool Contains(RectTransform rt, Vector2 position)
		{
			if (rt == null)
				return false;
			Vector3 p = rt.InverseTransformPoint(new Vector3(position.x, position.y, rt.position.z));
			Rect r = rt.rect;
			return p.x >= r.min.x && p.x <= r.min.x + r.width && p.y >= r.min.y && p.y <= r.min.y + r.height;
		}

		// What the input module does for the mouse: when the topmost control under the pointer
		// changes, OnPointerEnter goes to it and its parents up to the one shared with the last.
		private void Update()
		{
			if (current != this)
				return;
			var data = new PointerEventData(this) { position = Input.mousePosition };
			var results = new List<RaycastResult>();
			RaycastAll(data, results);
			GameObject target = results.Count > 0 ? results[0].gameObject : null;
			if (target == hovered)
				return;
			GameObject old = hovered;
			hovered = target;
			for (Transform t = target != null ? target.transform : null; t != null && !(old != null && old.transform.IsChildOf(t)); t = t.parent)
				foreach (IPointerEnterHandler h in t.GetComponents<IPointerEnterHandler>())
					h.OnPointerEnter(data);
		}
	}

	/// <summary>The pad and keyboard part of Unity's StandaloneInputModule, on the EventSystem's
	/// object: a navigation axis past the dead zone moves the selection to the selected control's
	/// explicit neighbour in that direction (at once, again after half a second, then ten times a
	/// second, in real time, Unity's defaults); automatic navigation, which needs a laid out screen,
	/// is not done. The submit button does to the selected control what a click does.</summary>
	public class StandaloneInputModule : MonoBehaviour
	{
		public string horizontalAxis { get; set; } = "Horizontal";
		public string verticalAxis { get; set; } = "Vertical";
		public string submitButton { get; set; } = "Submit";
		[System.NonSerialized] float nextMoveTime;
		[System.NonSerialized] int consecutiveMoves;

		private void Update()
		{
			EventSystem system = EventSystem.current;
			GameObject selected = system != null && system.gameObject == gameObject ? system.currentSelectedGameObject : null;
			if (selected == null)
				return;
			var move = new Vector2(Input.GetAxisRaw(horizontalAxis), Input.GetAxisRaw(verticalAxis));
			if (move.magnitude < 0.6f)
				consecutiveMoves = 0;
			else if (Input.GetButtonDown(horizontalAxis) || Input.GetButtonDown(verticalAxis) || Time.unscaledTime >= nextMoveTime)
			{
				nextMoveTime = Time.unscaledTime + (consecutiveMoves++ == 0 ? 0.5f : 0.1f);
				Navigation nav = selected.GetComponent<Selectable>() is Selectable from ? from.navigation : default;
				Selectable to = Mathf.Abs(move.x) > Mathf.Abs(move.y) ? (move.x > 0 ? nav.selectOnRight : nav.selectOnLeft) : move.y > 0 ? nav.selectOnUp : nav.selectOnDown;
				if (to != null && to.isActiveAndEnabled)
					system.SetSelectedGameObject(selected = to.gameObject);
			}
			if (Input.GetButtonDown(submitButton))
				foreach (IPointerClickHandler h in selected.GetComponents<IPointerClickHandler>())
					h.OnPointerClick(new PointerEventData(system));
		}
	}
}
