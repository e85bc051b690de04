/*
 * Five star presets numbered from zero, Cross first and Sunny_Cross last.
 */
using UnityEngine;

namespace AmplifyBloom
{
	public enum StarLibType
	{
		Cross = 0,
		Cross_Filter,
		Snow_Cross,
		Vertical,
		Sunny_Cross
	}
}
