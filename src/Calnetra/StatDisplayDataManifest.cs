/*
 * Holds display settings for each statistic in a list built in the editor, and finds entries by
 * TrackedStat. Each entry gives a display name, whether the value is shown as a time, and whether
 * it is hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calnetra
{
	[Serializable]
	public class StatDisplayData
	{
		public TrackedStat Statistic
		{
			get => statistic;
		}

		public string DescriptiveName
		{
			get
			{
				// An empty name falls back to the enum member's name.
				if (descriptiveName != string.Empty)
					return descriptiveName;

				return statistic.ToString();
			}
		}

		public bool AsTime
		{
			get => asTime;
		}

		public bool ForceNoDisplay
		{
			get => forceNoDisplay;
		}

		[SerializeField]
		private TrackedStat statistic;

		[SerializeField]
		private string descriptiveName;

		[SerializeField]
		private bool asTime;

		[SerializeField]
		private bool forceNoDisplay;
	}

	[CreateAssetMenu(menuName = "Calnetra/Stat Display Data Manifest")]
	public class StatDisplayDataManifest : ScriptableObject
	{
		public StatDisplayData GetStatDisplayData(TrackedStat stat)
		{
			// A linear search returns the first match, so later duplicates are ignored. A stat
			// with no entry throws.
			foreach (var data in statDisplayData)
			{
				if (data.Statistic == stat)
				{
					return data;
				}
			}

			throw new Exception($"StatDisplayData entry does not exist for the TrackedStatistic {stat}!");
		}

		[SerializeField]
		private List<StatDisplayData> statDisplayData;
	}
}
