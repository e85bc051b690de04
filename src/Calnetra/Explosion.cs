/*
 * When created, finds all colliders within explosionDistance and damages each Brick on an attached
 * rigidbody once. It then destroys its own object in the same Awake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calnetra
{
	public class Explosion : MonoBehaviour
	{
		[SerializeField] private float explosionDistance = 1f;

		void Awake()
		{
			Collider2D[] foundColliders = Physics2D.OverlapCircleAll(transform.position, explosionDistance);
			// A brick with several colliders shows up more than once among the overlaps; the set
			// limits it to a single Damage call.
			HashSet<Brick> foundBricks = new HashSet<Brick>();

			foreach (var col in foundColliders)
			{
				Rigidbody2D foundAttachedBody = col.attachedRigidbody;
				if (foundAttachedBody == null)
					continue;

				Brick foundBrick = foundAttachedBody.GetComponent<Brick>();
				if (foundBrick == null)
					continue;

				if (foundBricks.Contains(foundBrick))
					continue;

				foundBricks.Add(foundBrick);
				foundBrick.Damage(this);
			}

			Destroy(gameObject);
		}
	}
}
