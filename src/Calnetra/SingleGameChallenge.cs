using System;
using UnityEngine;

namespace Calnetra
{
	public abstract class SingleGameChallenge : ScriptableObject
	{
		/// <summary>
		/// The A and B names share the values 1 to 3, so they are two labels for the same three
		/// levels and compare equal.
		/// </summary>
		public enum Difficulty
		{
			A_Easy = 1,
			A_Medium = 2,
			A_Hard = 3,
			B_Cool = 1,
			B_Mild = 2,
			B_Spicy = 3
		}

		public Difficulty ConfiguredDifficulty
		{
			get
			{
				return difficulty;
			}
		}

		[SerializeField]
		private int scoreWhenAchieved;

		[SerializeField]
		private Difficulty difficulty = Difficulty.A_Easy;

		[SerializeField, TextArea]
		private string displayText;

		[SerializeField, TextArea]
		private string challengeRequirements;

		private bool achieved;

		/// <summary>
		/// Check <see cref="RecordedEvent"/> implementors for type of object to expect.
		/// </summary>
		public abstract void OnEventRecorded(RecordedEvent newEvent);

		/// <summary>
		/// Gets the auto generated text describing how to achieve the challenge.
		/// </summary>
		public abstract string GetChallengeRequirement();
	
		/// <summary>
		/// Calculates the challenge progress from 0-1, with 1 being completion.
		/// See <see cref="ShouldReceiveEvents"/> for when this updates.
		/// </summary>
		public abstract float CalculateProgress();
	
		/// <summary>
		/// Should this challenge receive new events?
		/// </summary>
		public bool ShouldReceiveEvents
		{
			// Once achieved, the challenge stops taking events until Reset is called.
			get => !achieved;
		}

		/// <summary>
		/// Clears the challenge to its initial state.
		/// </summary>
		public void Reset()
		{
			achieved = false;
			ResetState();
		}

		/// <summary>
		/// Gets challenge progress from 0-1.
		/// </summary>
		public float GetProgress()
		{
			// An achieved challenge reports full progress whatever the subclass would calculate.
			if (achieved) return 1;

			return Mathf.Clamp01(CalculateProgress());
		}

		/// <summary>
		/// Gets the challenge description. Will use <see cref="GetChallengeRequirement"/> when none is set.
		/// </summary>
		public string GetDisplayText()
		{
			// Text made only of whitespace counts as unset, so the generated requirement is shown
			// instead.
			if (displayText == string.Empty || displayText.Trim() == string.Empty)
				return GetChallengeRequirement();

			return displayText;
		}

		protected abstract void ResetState();

		protected virtual void OnValidate()
		{
			// Keeps the inspector copy of the requirement text in step with the subclass on each
			// edit.
			challengeRequirements = GetChallengeRequirement();
		}

		/// <summary>
		/// Marks as acheived and adds the set score.
		/// </summary>
		protected void MarkAsAcheived()
		{
			// Guards against awarding the score more than once per reset.
			if (!achieved)
			{
				achieved = true;
				// The points are added without going to the combo's score counter.
				GameManager.AddPoints(scoreWhenAchieved, getsComboBonus: false);
			}
		}

		public int ScoreWhenAchieved
		{
			get => scoreWhenAchieved;
		}
	}
}
