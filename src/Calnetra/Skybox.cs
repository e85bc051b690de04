/*
 * Drives a skybox Animator from the game state. A state-change handler sends the current state as
 * the "State" integer. Each frame it feeds the game timer during play, or 0 otherwise, and sets a
 * playback speed of 10 while fast-forwarding and 1 otherwise.
 */
using UnityEngine;

namespace Calnetra
{
	public class Skybox : MonoBehaviour
	{
		[SerializeField]
		private Animator skyboxAnimator;

		void Awake()
		{
			GameManager.OnGameStateChanged += GameManager_OnGameStateChanged;
		}

		void OnDestroy()
		{
			GameManager.OnGameStateChanged -= GameManager_OnGameStateChanged;
		}

		/// <summary>
		/// Reads GameManager.CurrentGameState and ignores the passed argument.
		/// </summary>
		private void GameManager_OnGameStateChanged(GameManager.GameState obj)
		{
			skyboxAnimator.SetInteger("State", (int)GameManager.CurrentGameState);
		}

		// Update is called once per frame
		void Update()
		{
			if (GameManager.CurrentGameState == GameManager.GameState.Ingame)
			{
				skyboxAnimator.SetFloat("gameTimer", GameManager.GameTimer);
			}
			else
			{
				// Reset it
				skyboxAnimator.SetFloat("gameTimer", 0);
			}
			if (GameManager.IsFastForwarding)
			{
				skyboxAnimator.SetFloat("Speed", 10);
			}
			else
			{
				skyboxAnimator.SetFloat("Speed", 1);
			}
		}
	}
}
