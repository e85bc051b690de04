// Stand-in for UnityEngine.Audio's AudioMixer and AudioMixerSnapshot (assets): a mixer keeps its
// exposed parameters; a snapshot holds values for them. A transition moves the parameters
// linearly, in real time, from where they are to the snapshot's values (or to a weighted blend of
// several snapshots); a value set with SetFloat overrides the snapshots, as in Unity.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> overrides = new Dictionary<string, float>();
		Dictionary<string, float> from = new Dictionary<string, float>(), to = new Dictionary<string, float>();
		float start, duration;

		/// <summary>The snapshot last transitioned to, or the heaviest of a blend (not in real
		/// Unity's API).</summary>
		public AudioMixerSnapshot currentSnapshot { get; private set; }

		public bool SetFloat(string name, float value)
		{
			overrides[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			if (overrides.TryGetValue(name, out value))
				return true;
			return TryGetSnapshotValue(name, out value);
		}

		bool TryGetSnapshotValue(string name, out float value)
		{
			bool hasFrom = from.TryGetValue(name, out float a), hasTo = to.TryGetValue(name, out float b);
			float t = duration <= 0 ? 1 : Mathf.Clamp01((Time.unscaledTime - start) / duration);
			value = hasFrom && hasTo ? Mathf.Lerp(a, b, t) : hasTo ? b : a;
			return hasFrom || hasTo;
		}

		public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
		{
			var sums = new Dictionary<string, float>();
			var totals = new Dictionary<string, float>();
			float heaviest = float.MinValue;
			for (int i = 0; i < snapshots.Length; i++)
			{
				if (snapshots[i] == null)
					continue;
				if (weights[i] > heaviest)
				{
					heaviest = weights[i];
					currentSnapshot = snapshots[i];
				}
				foreach (var pair in snapshots[i].values)
				{
					sums.TryGetValue(pair.Key, out float sum);
					totals.TryGetValue(pair.Key, out float total);
					sums[pair.Key] = sum + weights[i] * pair.Value;
					totals[pair.Key] = total + weights[i];
				}
			}
			var now = new Dictionary<string, float>();
			var names = new HashSet<string>(from.Keys);
			names.UnionWith(to.Keys);
			foreach (string name in names)
				if (TryGetSnapshotValue(name, out float v))
					now[name] = v;
			var target = new Dictionary<string, float>(now);
			foreach (var pair in sums)
				target[pair.Key] = totals[pair.Key] != 0 ? pair.Value / totals[pair.Key] : pair.Value;
			from = now;
			to = target;
			start = Time.unscaledTime;
			duration = timeToReach;
		}
	}

	public class AudioMixerSnapshot : Object
	{
		/// <summary>A snapshot of a mixer (in Unity only the editor makes them).</summary>
		public AudioMixerSnapshot(AudioMixer audioMixer, string name)
		{
			this.audioMixer = audioMixer;
			this.name = name;
		}

		public AudioMixer audioMixer { get; }

		/// <summary>The parameter values this snapshot holds (set by the host; not in real Unity's
		/// API).</summary>
		public Dictionary<string, float> values { get; } = new Dictionary<string, float>();

		public void TransitionTo(float timeToReach) =>
			audioMixer.TransitionToSnapshots(new[] { this }, new[] { 1f }, timeToReach);
	}
}
