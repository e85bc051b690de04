/*
 * Two named actions: Press at zero and Slide at one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AmplifyBloom
{
	public enum DemoUIElementAction
	{
		Press,
		Slide
	}
}
