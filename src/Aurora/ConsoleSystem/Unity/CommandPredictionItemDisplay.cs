/*
 * Pooled row in the console's prediction tree. Namespace rows group deeper rows and Command rows
 * end a command's path; ConsoleInterface counts only Command rows when matching highlights to the
 * selection index, so EntryType must be set through Initialise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Aurora.ConsoleSystem.Unity
{
	[AddComponentMenu("")]
	public class CommandPredictionItemDisplay : MonoBehaviour
	{
		#region --Public Enums--
		public enum Type { Command, Namespace }
		#endregion

		#region --Public Properties--
		public Type EntryType { get; private set; }
		#endregion

		#region --Public Methods--
		public void SetHighlight(bool highlight)
		{
			highlightBacking.SetActive(highlight);
		}

		public void Initialise(Type entryType, string text)
		{
			EntryType = entryType;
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
