// Stand-in for TMPro.TMP_InputField: keeps its text; selecting it focuses it with all its text
// selected, as TextMeshPro does by default; Return or KeypadEnter in the focused field raises
// onSubmit with the text and ends the editing. The host types with Type.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable
	{
		[System.Serializable] public class SubmitEvent : UnityEvent<string> { }

		[SerializeField] string m_Text = "";
		[SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
		[System.NonSerialized] bool focused, allSelected;

		public string text { get => m_Text; set => m_Text = value ?? ""; }
		public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }

		void Activate()
		{
			focused = true;
			allSelected = true;
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			Activate();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			base.OnDeselect(eventData);
			focused = false;
		}

		/// <summary>What typing does (not in real Unity's API): focuses the field if it is not
		/// focused, as a click in it would, then replaces the selected text or adds at the end.</summary>
		public void Type(string typed)
		{
			if (!focused)
				Activate();
			text = allSelected ? typed : m_Text + typed;
			allSelected = false;
		}

		private void Update()
		{
			if (focused && selected && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
			{
				focused = false;
				m_OnSubmit.Invoke(m_Text);
			}
		}
	}
}
