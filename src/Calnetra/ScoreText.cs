/*
 * Every frame, writes either the current score or the stored high score into a text field,
 * formatted with group separators.
 */
namespace Calnetra
{
    using UnityEngine;

    using TMPro;

    public class ScoreText : MonoBehaviour
    {

        public TextMeshProUGUI textMesh;
        public ScoreType scoreType;
        public enum ScoreType
        {
            CurrentScore,
            HighScore
        }
    
        /// <summary>
        /// The text is polled each frame, so it follows score changes without any event
        /// subscription.
        /// </summary>
        private void Update()
        {
            if (scoreType==ScoreType.CurrentScore)
            {
                textMesh.text = GameManager.CurrentScore.ToString("N0");
            }
            if (scoreType==ScoreType.HighScore)
            {
                textMesh.text = PlayFabStatManager.GetStatValue(TrackedStat.Highscore).ToString("N0");
            }
        }
    }
}
