// Stand-in for UnityEngine.EventSystems.EventSystem: the current selection, with OnSelect and
// OnDeselect sent to the objects' handlers.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}
	public interface IEventSystemHandler { }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }
		public GameObject currentSelectedGameObject { get; private set; }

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
	}
}
