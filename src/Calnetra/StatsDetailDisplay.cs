/*
 * Builds the stats screen: one item per displayed TrackedStat, valued from PlayerPrefs, and one
 * per macro challenge, then links their navigation to each other and to the exit button. A rebuild
 * is requested on Awake, on entering the Stats state and on world level updates, and Update runs
 * it only once PlayFab reports a login.
 */
using Aurora.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Calnetra
{
	public class StatsDetailDisplay : MonoBehaviour
	{
		[SerializeField]
		private Selectable exitButton;

		[SerializeField]
		private ScrollRect statScrollRect, challengeScrollRect;

		[SerializeField]
		private RectTransform statItemParent, challengeItemParent;

		[SerializeField]
		private PlayerStatItemDisplay statDisplayTemplate;

		[SerializeField]
		private StatDisplayDataManifest statDisplayDataManifest;

		[SerializeField]
		private ChallengeItemDisplay challengeDisplayTemplate;

		private List<PlayerStatItemDisplay> statDisplayItems = new List<PlayerStatItemDisplay>();

		private List<ChallengeItemDisplay> challengeDisplayItems = new List<ChallengeItemDisplay>();

		/// <summary>
		/// Requests made before the next eligible Update collapse into one rebuild. A request stays
		/// pending while no one is logged in.
		/// </summary>
		private bool queuedRebuild;

		private Action worldLevelUpdated;

		private void Awake()
		{
			GameManager.OnGameStateChanged += GameManager_OnGameStateChanged;

			// The delegate is kept in a field so OnDestroy can unsubscribe the same instance.
			worldLevelUpdated = () =>
			{
				queuedRebuild = true;
			};
			WorldLevelController.OnUpdated += worldLevelUpdated;
			queuedRebuild = true;
		}

		private void OnDestroy()
		{
			GameManager.OnGameStateChanged -= GameManager_OnGameStateChanged;
			WorldLevelController.OnUpdated -= worldLevelUpdated;
		}

		private void GameManager_OnGameStateChanged(GameManager.GameState obj)
		{
			if (GameManager.CurrentGameState == GameManager.GameState.Stats)
			{
				queuedRebuild = true;
			}
		}

		// Update is called once per frame
		private void Update()
		{
			if (queuedRebuild && PlayFabManager.IsLoggedIn)
			{
				queuedRebuild = false;
				BuildLists();
				BuildNavigations();
			}
			
			// While Mouse.Active is false, both scroll rects are asked every frame to focus on the
			// current selection.
			if (!Mouse.Active)
			{
				challengeScrollRect.TryFocusOnSelected(10d);
				statScrollRect.TryFocusOnSelected(10d);
			}
		}

		private void BuildLists()
		{
			foreach (PlayerStatItemDisplay statItem in statDisplayItems)
			{
				Destroy(statItem.gameObject);
			}

			statDisplayItems.Clear();

			foreach (ChallengeItemDisplay challengeItem in challengeDisplayItems)
			{
				Destroy(challengeItem.gameObject);
			}

			challengeDisplayItems.Clear();

			//Create player stats
			foreach (TrackedStat stat in Enum.GetValues(typeof(TrackedStat)))
			{
				// Every TrackedStat value is looked up, so the manifest needs an entry for each
				// one or this throws. Entries marked ForceNoDisplay are skipped.
				StatDisplayData statDisplayData = statDisplayDataManifest.GetStatDisplayData(stat);

				if (statDisplayData.ForceNoDisplay)
				{
					continue;
				}

				PlayerStatItemDisplay statDisplayItem = Instantiate(statDisplayTemplate);
				// After parenting, scale is set to one and local z to zero so each clone sits flat
				// in the layout parent.
				statDisplayItem.transform.SetParent(statItemParent);
				statDisplayItem.gameObject.SetActive(true);
				statDisplayItem.transform.localScale = Vector3.one;
				// Instantiate appends "(Clone)", so a template named "Item(Template)" becomes
				// "Item(<stat>)".
				statDisplayItem.name = statDisplayItem.name.Replace("(Template)(Clone)", $"({stat})");
				Vector3 pos = statDisplayItem.transform.localPosition;
				pos.z = 0;
				statDisplayItem.transform.localPosition = pos;
				string descriptiveName = statDisplayData.DescriptiveName;
				// Read under the enum member's name; a missing key gives 0.
				var value = PlayerPrefs.GetInt(stat.ToString());
				var valueStr = value.ToString("n0");
				if (statDisplayData.AsTime)
				{
					// Time stats are in milliseconds: 3,725,000 shows as 1h 2m 5s, and 125,000 as
					// 2m 5s. Hours don't wrap, so 90,000,000 shows as 25h 0m 0s.
					var timePassed = new TimeSpan(0, 0, 0, 0, value);
					if (timePassed.TotalHours >= 1)
					{
						valueStr = $"{(int)timePassed.TotalHours}h {timePassed.Minutes}m {timePassed.Seconds}s";
					}
					else
					{
						valueStr = $"{timePassed.Minutes}m {timePassed.Seconds}s";
					}
				}
				statDisplayItem.SetText(new PlayerStatItem
				{
					DescriptiveName = descriptiveName,
					ValueString = valueStr
				});
				statDisplayItems.Add(statDisplayItem);
			}

			//Create challenges
			for (int i = 0; i < MacroChallengeManager.ChallengeCount; i++)
			{
				var challengeDisplayItem = Instantiate(challengeDisplayTemplate);
				challengeDisplayItem.transform.SetParent(challengeItemParent);
				challengeDisplayItem.gameObject.SetActive(true);
				challengeDisplayItem.transform.localScale = Vector3.one;
				challengeDisplayItem.name = challengeDisplayItem.name.Replace("(Template)(Clone)", $"({i})");
				Vector3 pos = challengeDisplayItem.transform.localPosition;
				pos.z = 0;
				challengeDisplayItem.transform.localPosition = pos;
				var macroChallenge = MacroChallengeManager.GetChallenge(i);
				challengeDisplayItem.SetText(macroChallenge);
				challengeDisplayItems.Add(challengeDisplayItem);
			}
		}

		private void BuildNavigations()
		{
			// Stat items link up and down to their neighbours, with null at both ends, and right
			// to the first challenge. This reads challengeDisplayItems[0], so it needs at least
			// one challenge item.
			for (int i = 0; i < statDisplayItems.Count; i++)
			{
				Selectable selectOnUp =
					(statDisplayItems.Count > (i - 1)) && (i > 0)
					? statDisplayItems[i - 1].Selectable
					: null;
				Selectable selectOnDown =
					(statDisplayItems.Count > (i + 1))
					? statDisplayItems[i + 1].Selectable
					: null;
				statDisplayItems[i].SetNavigation(null, challengeDisplayItems[0].Selectable, selectOnUp, selectOnDown);
			}

			for (int j = 0; j < challengeDisplayItems.Count; j++)
			{
				// The first challenge's up leads to the exit button. Every challenge goes left to
				// the first stat item and right to the exit button.
				Selectable selectOnUp =
					(challengeDisplayItems.Count > (j - 1)) && (j > 0)
					? challengeDisplayItems[j - 1].Selectable
					: exitButton;
				Selectable selectOnDown =
					(challengeDisplayItems.Count > (j + 1))
					? challengeDisplayItems[j + 1].Selectable
					: null;
				challengeDisplayItems[j].SetNavigation(statDisplayItems[0].Selectable, exitButton, selectOnUp, selectOnDown);
			}


			// Navigation is a struct, so it is copied, edited and assigned back. The exit button's
			// left and down both lead to the first challenge.
			var exitNav = exitButton.navigation;
			exitNav.selectOnLeft = challengeDisplayItems[0].Selectable;
			exitNav.selectOnDown = challengeDisplayItems[0].Selectable;
			exitButton.navigation = exitNav;
		}
	}
}
