/*
 * Pooled block of console log output; ConsoleInterface appends lines to its Text until it grows
 * past 2000 characters.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Aurora.ConsoleSystem.Unity
{
	[AddComponentMenu("")]
	public class TextLogItemDisplay : MonoBehaviour
	{
		#region --Public Properties--
		public Text TextComponent => textComponent;
		#endregion

		#region --Serializable Fields--
		[SerializeField]
		private Text textComponent = null;
		#endregion
	}
}
