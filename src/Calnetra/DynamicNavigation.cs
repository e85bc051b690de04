/*
 * Rewires one UI Selectable's directional navigation for each game state. On every state change,
 * it looks for the first configured entry matching GameManager.CurrentGameState and copies that
 * entry's four targets into the selectable. A state with no entry leaves the previous navigation
 * in place.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Calnetra
{
	public class DynamicNavigation : MonoBehaviour
	{
		[SerializeField] private Selectable selectable = null;
		[SerializeField] private List<NavigationState> navigationTargets = null;

		/// <summary>
		/// Pairs a game state with the navigation targets to use while that state is current.
		/// </summary>
		[System.Serializable]
		private class NavigationState
		{
			[SerializeField] private GameManager.GameState state = GameManager.GameState.Invalid;
			[SerializeField] private NavigationTargets navigationTargets = null;

			public GameManager.GameState State { get { return state; } }
			public NavigationTargets NavigationTargets { get { return navigationTargets; } }
		}

		[System.Serializable]
		private class NavigationTargets
		{
			[SerializeField] private Selectable selectOnLeft = null;
			[SerializeField] private Selectable selectOnRight = null;
			[SerializeField] private Selectable selectOnUp = null;
			[SerializeField] private Selectable selectOnDown = null;

			public Selectable SelectOnLeft { get { return selectOnLeft; } }
			public Selectable SelectOnRight { get { return selectOnRight; } }
			public Selectable SelectOnUp { get { return selectOnUp; } }
			public Selectable SelectOnDown { get { return selectOnDown; } }
		}

		void Awake()
		{
			GameManager.OnGameStateChanged += GameManager_OnGameStateChanged;
		}

		void OnDestroy()
		{
			GameManager.OnGameStateChanged -= GameManager_OnGameStateChanged;
		}

		private void GameManager_OnGameStateChanged(GameManager.GameState obj)
		{
			foreach (var nav in navigationTargets)
			{
				if (nav.State == GameManager.CurrentGameState)
				{
					// Navigation is a struct, so it is copied out, edited and assigned back;
					// editing selectable.navigation in place would not change the selectable.
					UnityEngine.UI.Navigation navigation = selectable.navigation;
					navigation.selectOnLeft = nav.NavigationTargets.SelectOnLeft;
					navigation.selectOnRight = nav.NavigationTargets.SelectOnRight;
					navigation.selectOnDown = nav.NavigationTargets.SelectOnDown;
					navigation.selectOnUp = nav.NavigationTargets.SelectOnUp;
					selectable.navigation = navigation;
					// Only the first matching entry is applied; later entries for the same state
					// are ignored.
					break;
				}
			}
		}
	}
}
