/*
 * Moves this object back and forth in local space between its starting position and moveTarget's
 * local position, at a fixed speed per physics step.
 */
using UnityEngine;

namespace Calnetra
{
	public class Slide : MonoBehaviour
	{
		[SerializeField]
		private Transform moveTarget;

		[SerializeField]
		private float speed;

		private Vector3 startTarget;

		private Vector3 currentTarget;

		private void Awake()
		{
			startTarget = transform.localPosition;
			currentTarget = moveTarget.localPosition;
		}

		private void FixedUpdate()
		{
			// Within 0.01 of either end the direction flips. The far end is re-read from
			// moveTarget each step, so moving moveTarget moves that end.
			if (Vector3.Distance(transform.localPosition, startTarget) < 0.01f)
			{
				currentTarget = moveTarget.localPosition;
			}
			if (Vector3.Distance(transform.localPosition, moveTarget.localPosition) < 0.01f)
			{
				currentTarget = startTarget;
			}

			transform.localPosition = Vector3.MoveTowards(transform.localPosition, currentTarget, speed * Time.fixedDeltaTime);
		}
	}
}
