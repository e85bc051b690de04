/*
 * Three threshold sizes valued zero to two: Full, Half and Quarter.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using UnityEngine.Rendering;

namespace AmplifyBloom
{
	public enum MainThresholdSizeEnum
	{
		Full = 0,
		Half,
		Quarter
	}
}
