using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Calnetra
{
	/// <summary>
	/// Ensures that a selection will always be present in the EventSystem while the EventSystem is active.
	/// Handles the case where the last selected GameObject is destroyed or deactivated.
	/// Example: DestroyAfterTime -> StatItemDisappearAllTogether -> Exit Menu -> Open Menu (Select remains on old StatItemDisplay)
	/// </summary>
	[AddComponentMenu("")]
	public class SelectionForceController : MonoBehaviour
	{
		/// <summary>
		/// Only the first controller is kept; later copies remove their component in Awake.
		/// </summary>
		private static SelectionForceController instance = null;

		private GameObject lastSelectedGameObject;

		private PointerEventData pointerData;

		private List<RaycastResult> raycastResultCache;

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		private static void Initialise()
		{
			// Created before the first scene loads and kept across loads, so selection is enforced
			// in every scene.
			var go = new GameObject("Selection Force Controller");
			var controller = go.AddComponent<SelectionForceController>();
			DontDestroyOnLoad(controller.gameObject);
		}

		private void Awake()
		{
			if (instance == null)
			{
				instance = this;
			}
			else if (instance != this)
			{
				Destroy(this);
			}
		}

		private void GetMouseSelection()
		{
			if (!Mouse.Active)
			{
				return;
			}

			EventSystem eventSystem = EventSystem.current;

			//Check if we have something expanded (dropdown)
			GameObject current = eventSystem.currentSelectedGameObject;
			// Walks up from the selection to see whether it sits inside an expanded dropdown.
			while (current != null)
			{
				TMP_Dropdown dropdown = current.GetComponent<TMP_Dropdown>();
				if (dropdown != null && dropdown.IsExpanded)
				{
					//Don't do anything if we have an open dropdown since it has focus.
					//If we are editing a dropdown, we can't change the selection because the dropdown stays focused unless mouse is over a dropdown item.
					return;
				}

				current = current.transform.parent?.gameObject;
			}

			Vector2 mousePos = Input.mousePosition;

			//cache to save memory allocation
			if (pointerData == null)
				pointerData = new PointerEventData(EventSystem.current);

			pointerData.position = mousePos;
			if (raycastResultCache == null)
				raycastResultCache = new List<RaycastResult>();
			else
				raycastResultCache.Clear();

			// Raycasts over all UI raycasters at the mouse position into the reused list.
			EventSystem.current.RaycastAll(pointerData, raycastResultCache);

			//sort by depth in ascending order
			//this way any elements stacked on top of each other will operate consistently
			raycastResultCache.Sort(SortRaycasts);

			//For cleanliness
			void UpdateSelection()
			{
				for (var i = 0; i < raycastResultCache.Count; i++)
				{
					//need to get the root object first, to ascend the heirarchy
					Transform currentTransform = raycastResultCache[i].gameObject.transform;

					//If no new root has been found, obviously we are stuck so cancel searching
					while (currentTransform != null)
					{
						Selectable selectable = currentTransform.GetComponent<Selectable>();

						//If this object is not selectable, we will check its parents
						if (selectable == null)
						{
							//If this is (probably) a canvas object (background), stop searching as we have hit a background object but no selectable
							//We also want to stop if we hit a scrollbar, as the Unity scroll rect seems to forget that it is scrollable if you select the scrollbar.
							if (currentTransform.GetComponent<Canvas>() != null || selectable is Scrollbar)
							{
								break;
							}
							else
							{
								// Check the parent next
								currentTransform = currentTransform.parent;
							}
						}
						else
						{
							//Yep, so we can force select it
							if (!(selectable is Scrollbar))
							{
								// Setting the loop index near int.MaxValue makes the increment end
								// the outer loop after the first match.
								eventSystem.SetSelectedGameObject(currentTransform.gameObject);

								// Found it so we can stop trying
								i = int.MaxValue - 1;
							}

							//Break either way
							break;
						}
					}
				}
			}

			if (raycastResultCache.Count > 0) UpdateSelection();
		}

		private static int SortRaycasts(RaycastResult a, RaycastResult b)
		{
			return a.depth.CompareTo(b.depth);
		}

		private void ForceSelection()
		{
			//Limit the selectables to the in game UI
			if ((GameManager.CurrentGameState == GameManager.GameState.Pregame || GameManager.CurrentGameState == GameManager.GameState.Ingame) && !GameManager.Paused)
			{
				// During unpaused play the UI is not navigated, so the remembered selection is
				// dropped to avoid restoring a stale one later.
				lastSelectedGameObject = null;
				return;
			}

			//Mouse selection override, setting the selection under mouse if it is selectable
			GetMouseSelection();

			//if we have a last selection, make sure it's still valid, and it is, but we have nothing selected
			bool lastObjectIsValid = lastSelectedGameObject != null && lastSelectedGameObject.activeInHierarchy;
			bool currObjectIsActive = EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.activeInHierarchy;
			// For the first half second of a state an inactive selection still counts as valid,
			// giving menus time to activate.
			bool currObjectIsValid = EventSystem.current.currentSelectedGameObject != null && (currObjectIsActive || GameManager.StateTimer < 0.5f);

			if (!currObjectIsValid && lastObjectIsValid)
			{
				EventSystem.current.SetSelectedGameObject(lastSelectedGameObject);
			}
			else if (!currObjectIsValid)
			{
				DefaultSelectionController.SetDefaultSelection();
			}

			// Remember whatever ended up selected so it can be restored if the selection is lost
			// later.
			lastSelectedGameObject = EventSystem.current.currentSelectedGameObject;

			// An inactive selection that the state grace period no longer keeps gets cleared
			currObjectIsActive = EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.activeInHierarchy;
			currObjectIsValid = EventSystem.current.currentSelectedGameObject != null && (currObjectIsActive || GameManager.StateTimer < 0.5f);
			// Once the grace period is over, an inactive object is cleared so it is neither kept
			// nor restored.
			if (!currObjectIsValid && !currObjectIsActive)
			{
				EventSystem.current.SetSelectedGameObject(null);
				lastSelectedGameObject = null;
			}
		}

		private void Update()
		{
			ForceSelection();
		}

		/// <summary>
		/// Run again after other scripts have updated, so a selection they cleared or disabled this
		/// frame is replaced before rendering.
		/// </summary>
		private void LateUpdate()
		{
			ForceSelection();
		}
	}
}
