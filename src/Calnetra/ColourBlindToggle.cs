/*
 * Shows the listed objects only while the colour-blind setting is on, following changes through
 * the GraphicsSettings event.
 */
using UnityEngine;

namespace Calnetra
{
	public class ColourBlindToggle : MonoBehaviour
	{
		[SerializeField]
		private GameObject[] gameObjectsToToggle;

		private void Awake()
		{
			GraphicsSettings.OnColourBlindChanged += GraphicsSettings_OnColourBlindChanged;
			// Applying the current value now makes the objects match the setting from the start
			// rather than after the first change.
			GraphicsSettings_OnColourBlindChanged(GraphicsSettings.ColourBlind);
		}

		/// <summary>
		/// The event is reached through the type, so unsubscribing stops it calling into a
		/// destroyed component.
		/// </summary>
		private void OnDestroy() => GraphicsSettings.OnColourBlindChanged -= GraphicsSettings_OnColourBlindChanged;

		private void GraphicsSettings_OnColourBlindChanged(bool colourBlind)
		{
			for (int i = 0; i < gameObjectsToToggle.Length; i++)
			{
				gameObjectsToToggle[i].SetActive(colourBlind);
			}
		}
	}
}
