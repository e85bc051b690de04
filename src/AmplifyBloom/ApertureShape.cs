/*
 * Names three aperture outline choices: square, hexagon and octagon.
 */
using UnityEngine;

namespace AmplifyBloom
{
	public enum ApertureShape
	{
		Square,
		Hexagon,
		Octagon
	}
}
