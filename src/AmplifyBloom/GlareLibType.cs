/*
 * Ten glare presets numbered from zero, CheapLens first and Custom last at nine.
 */
using UnityEngine;

namespace AmplifyBloom
{
	public enum GlareLibType
	{
		CheapLens = 0,
		CrossScreen,
		CrossScreenSpectral,
		SnowCross,
		SnowCrossSpectral,
		SunnyCross,
		SunnyCrossSpectral,
		VerticalSlits,
		HorizontalSlits,
		Custom
	}
}
