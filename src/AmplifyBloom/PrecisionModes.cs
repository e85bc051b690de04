/*
 * Two precision choices: Low at zero and High at one.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace AmplifyBloom
{
	public enum PrecisionModes
	{
		Low,
		High
	}
}
