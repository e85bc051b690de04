/*
 * Declares one Destroy method that implementing types must provide.
 */
using UnityEngine;

namespace AmplifyBloom
{
	interface IAmplifyItem
	{
		void Destroy();
	}
}
