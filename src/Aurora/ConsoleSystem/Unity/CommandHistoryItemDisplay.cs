/*
 * Pooled row for one earlier submission in the console's history list; ConsoleInterface sets its
 * text and toggles the highlight object as the selection moves.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Aurora.ConsoleSystem.Unity
{
	[AddComponentMenu("")]
	public class CommandHistoryItemDisplay : MonoBehaviour
	{
		#region --Public Methods--
		public void SetHighlight(bool highlight)
		{
			highlightBacking.SetActive(highlight);
		}

		public void Initialise(string text)
		{
			this.text.text = text;
		}
		#endregion

		#region --Serializable Fields--
		[SerializeField]
		private GameObject highlightBacking = null;
		[SerializeField]
		private Text text = null;
		#endregion
	}
}
