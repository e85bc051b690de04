// Stand-in for Amplify Bloom's camera effect (AmplifyBloom.AmplifyBloomEffect): it keeps the
// bloom values the game sets and draws nothing. The package's enums are the game's own, in src.
using System;
using UnityEngine;

namespace AmplifyBloom
{
	public class AmplifyBloomEffect : MonoBehaviour
	{
		[SerializeField] float m_overallIntensity, m_overallThreshold, m_lensStarburstStrength;
		[SerializeField] AmplifyGlare m_anamorphicGlare = new AmplifyGlare();

		public float OverallIntensity { get => m_overallIntensity; set => m_overallIntensity = value; }
		public float OverallThreshold { get => m_overallThreshold; set => m_overallThreshold = value; }
		public float LensStarburstStrength { get => m_lensStarburstStrength; set => m_lensStarburstStrength = value; }
		public AmplifyGlare LensGlareInstance => m_anamorphicGlare;
	}

	[Serializable]
	public class AmplifyGlare
	{
		[SerializeField] float m_intensity, m_overallStreakScale;
		public float Intensity { get => m_intensity; set => m_intensity = value; }
		public float OverallStreakScale { get => m_overallStreakScale; set => m_overallStreakScale = value; }
	}
}
