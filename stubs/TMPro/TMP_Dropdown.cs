// Stand-in for TMPro.TMP_Dropdown: options and a value whose setter raises onValueChanged only
// on a change; a pointer click (or Show) opens the list, as TextMeshPro does, into the private
// fields m_Dropdown (the list, with a ScrollRect and one Toggle item per option, each item the
// next one's neighbour up for pad navigation, under the dropdown) and m_Blocker (a full-screen
// Button under the top canvas that closes it), which the game reads by reflection. Clicking an
// item picks its option and closes the list.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Dropdown : Selectable, IPointerClickHandler
	{
		[System.Serializable]
		public class OptionData
		{
			[SerializeField] string m_Text;
			public OptionData(string text) { m_Text = text; }
			public string text { get => m_Text; set => m_Text = value; }
		}

		[System.Serializable] public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] TMP_Text m_CaptionText;
		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] int m_Value;
		[SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
		[System.NonSerialized] GameObject m_Dropdown, m_Blocker;

		public List<OptionData> options
		{
			get => m_Options;
			set
			{
				m_Options = value;
				RefreshShownValue();
			}
		}
		public TMP_Text captionText { get => m_CaptionText; set => m_CaptionText = value; }
		public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
		public bool IsExpanded => m_Dropdown != null;

		public int value
		{
			get => m_Value;
			set
			{
				if (value == m_Value || m_Options.Count == 0)
					return;
				m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
				RefreshShownValue();
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		public void RefreshShownValue()
		{
			if (m_CaptionText != null)
				m_CaptionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text ?? "" : "";
		}

		public virtual void OnPointerClick(PointerEventData eventData) => Show();

		public void Show()
		{
			if (!isActiveAndEnabled || !interactable || m_Dropdown != null)
				return;
			var rect = transform as RectTransform;
			float itemHeight = rect != null ? rect.sizeDelta.y : 100f;
			m_Dropdown = Overlay("Dropdown List", transform, 30000);
			ScrollRect scroll = m_Dropdown.AddComponent<ScrollRect>();
			var content = new GameObject("Content", typeof(RectTransform));
			content.transform.SetParent(m_Dropdown.transform, false);
			scroll.viewport = (RectTransform)m_Dropdown.transform;
			scroll.content = (RectTransform)content.transform;
			Toggle previous = null;
			for (int i = 0; i < m_Options.Count; i++)
			{
				var item = new GameObject("Item " + i + ": " + m_Options[i].text, typeof(RectTransform));
				item.transform.SetParent(content.transform, false);
				var itemRect = (RectTransform)item.transform;
				itemRect.sizeDelta = new Vector2(rect != null ? rect.sizeDelta.x : 100f, itemHeight);
				itemRect.localPosition = new Vector3(0, -(i + 1) * itemHeight, 0);
				var label = new GameObject("Item Label", typeof(RectTransform));
				label.transform.SetParent(item.transform, false);
				label.AddComponent<TextMeshProUGUI>().text = m_Options[i].text;
				Toggle toggle = item.AddComponent<Toggle>();
				toggle.isOn = i == m_Value;
				toggle.onValueChanged.AddListener(x => OnSelectItem(toggle));
				if (toggle.isOn)
					toggle.Select();
				if (previous != null)
				{
					Navigation down = previous.navigation;
					down.mode = Navigation.Mode.Explicit;
					down.selectOnDown = toggle;
					previous.navigation = down;
					toggle.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = previous };
				}
				previous = toggle;
			}

			Transform top = transform;
			for (Transform t = transform; t != null; t = t.parent)
				if (t.GetComponent<Canvas>() != null)
					top = t;
			m_Blocker = Overlay("Blocker", top, 29999);
			m_Blocker.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
			((RectTransform)m_Blocker.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
			m_Blocker.AddComponent<Button>().onClick.AddListener(Hide);
		}

		// A child drawn above the rest: its own canvas and raycaster, as TextMeshPro gives the list
		// and the blocker.
		static GameObject Overlay(string name, Transform parent, int sortingOrder)
		{
			var go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			go.AddComponent<Canvas>().sortingOrder = sortingOrder;
			go.AddComponent<GraphicRaycaster>();
			return go;
		}

		void OnSelectItem(Toggle toggle)
		{
			if (!toggle.isOn)
				toggle.isOn = true;
			value = toggle.transform.GetSiblingIndex();
			Hide();
		}

		public void Hide()
		{
			DestroyList();
			Select();
		}

		void DestroyList()
		{
			if (m_Dropdown != null)
				Destroy(m_Dropdown);
			if (m_Blocker != null)
				Destroy(m_Blocker);
			m_Dropdown = null;
			m_Blocker = null;
		}

		private void OnDisable() => DestroyList();
	}
}
