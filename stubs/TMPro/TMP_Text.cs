// Stand-in for TextMeshPro's text components (TMPro.TMP_Text, TextMeshProUGUI): they keep their
// text; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : Graphic
	{
		[SerializeField] string m_text = "";
		public virtual string text { get => m_text; set => m_text = value ?? ""; }
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
