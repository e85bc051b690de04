/*
 * Ten named debug display choices, with None first at value zero.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace AmplifyBloom
{
	public enum DebugToScreenEnum
	{
		None,
		Bloom,
		MainThreshold,
		FeaturesThreshold,
		TemporalFilter,
		BokehFilter,
		LensFlare,
		LensGlare,
		LensDirt,
		LensStarburst
	}
}
