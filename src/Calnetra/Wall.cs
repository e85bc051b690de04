/*
 * Makes a wall react to balls. Each frame it passes the game state to an optional Animator. A
 * collision with a Ball fires "Hit" and spawns the optional sound prefab at the wall.
 */
using UnityEngine;

namespace Calnetra
{
	public class Wall : MonoBehaviour
	{
		public GameObject onHitSoundPrefab;

		[SerializeField]
		private Animator animator;

		private void Update()
		{
			if (animator)
			{
				animator.SetInteger("GameState", (int)GameManager.CurrentGameState);
			}
		}

		private void OnCollisionEnter2D(Collision2D collision)
		{
			if (collision.collider.GetComponent<Ball>() != null)
			{
				if (animator != null)
				{
					animator.SetTrigger("Hit");
				}

				if (onHitSoundPrefab != null)
				{
					Instantiate(onHitSoundPrefab, transform.position, Quaternion.identity);
				}
			}
		}
	}
}
