/*
 * Copies the current game state into its animator's GameState integer every frame, whenever an
 * animator is assigned.
 */
using UnityEngine;

namespace Calnetra
{
	public class DeathWall : MonoBehaviour
	{
		[SerializeField] private Animator animator = null;

		void Update()
		{
			if (animator)
			{
				animator.SetInteger("GameState", (int)GameManager.CurrentGameState);
			}
		}
	}
}
