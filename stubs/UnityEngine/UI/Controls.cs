// Stand-in for UnityEngine.UI's controls: they keep their values and raise their events as Unity
// does; nothing is drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
	}

	public class Text : Graphic
	{
		[SerializeField] string textValue = "";
		public virtual string text { get => textValue; set => textValue = value ?? ""; }
	}

	public class Selectable : MonoBehaviour, ISelectHandler, IDeselectHandler
	{
		[SerializeField] Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
		public bool interactable { get; set; } = true;
		public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
		[System.NonSerialized] internal bool selected;
		public virtual void Select()
		{
			if (EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}
		public virtual void OnSelect(BaseEventData eventData) => selected = true;
		public virtual void OnDeselect(BaseEventData eventData) => selected = false;
	}

	public class InputField : Selectable
	{
		[System.Serializable] public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] string textValue = "";
		[System.NonSerialized] bool active;
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public string text
		{
			get => textValue;
			set
			{
				value ??= "";
				if (value == textValue)
					return;
				textValue = value;
				caretPosition = Mathf.Min(caretPosition, value.Length);
				onValueChanged.Invoke(value);
			}
		}
		public int caretPosition { get; set; }
		public bool isFocused => active && selected;
		public void ActivateInputField() => active = true;
		/// <summary>
		/// The shift argument is ignored here; in Unity it extends the selection to the end instead
		/// of only moving the caret.
		/// </summary>
		public void MoveTextEnd(bool shift) => caretPosition = textValue.Length;
		public override void OnDeselect(BaseEventData eventData)
		{
			base.OnDeselect(eventData);
			active = false;
		}

		/// <summary>What typing does: inserts text at the caret.</summary>
		public void Type(string typed)
		{
			int at = caretPosition;
			caretPosition = at + typed.Length;
			text = textValue.Insert(at, typed);
		}
	}

	public class ScrollRect : MonoBehaviour
	{
		[SerializeField] RectTransform contentField, viewportField;
		public RectTransform content { get => contentField; set => contentField = value; }
		public RectTransform viewport { get => viewportField; set => viewportField = value; }
	}

	/// <summary>
	/// Has no value or events here, unlike Unity's Scrollbar.
	/// </summary>
	public class Scrollbar : Selectable
	{
	}
}
