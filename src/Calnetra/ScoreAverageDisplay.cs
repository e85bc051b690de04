/*
 * Shows the average score before and after a game, with an up or down arrow for the change. The
 * previous value is static: it is taken when the game loads and moved on after each display. Each
 * enable therefore compares against the value seen at the previous enable.
 */
using TMPro;
using UnityEngine;
using Aurora;

namespace Calnetra
{
    public class ScoreAverageDisplay : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI oldAverageScoreText = null;
        [SerializeField] private TextMeshProUGUI newAverageScoreText = null;
        [SerializeField] private GameObject upArrow = null;
        [SerializeField] private GameObject downArrow = null;

        static ReadOnlyTrackedValue<int> averageScore;
        static int oldAverageScore;

        [RuntimeInitializeOnLoadMethod]
        static void Initialise()
        {
            averageScore = PlayFabStatManager.GetStat(TrackedStat.AverageScore);
            // Runs once after load to set the first "old" value.
            oldAverageScore = averageScore.Value;
        }

        void OnEnable()
        {
            if (averageScore == null)
            {
                averageScore = PlayFabStatManager.GetStat(TrackedStat.AverageScore);
            }

            oldAverageScoreText.text = oldAverageScore.ToString("N0");
            newAverageScoreText.text = averageScore.Value.ToString("N0");
            upArrow.SetActive(oldAverageScore < averageScore.Value);
            // Equal values hide both arrows.
            downArrow.SetActive(oldAverageScore > averageScore.Value);

            // The next display compares against the value just shown.
            oldAverageScore = averageScore.Value;
        }
    }
}
