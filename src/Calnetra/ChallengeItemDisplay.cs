/*
 * Fills one challenge entry in a list with the challenge's description and either a completed
 * label or a progress text. It also sets explicit neighbours for controller and keyboard
 * navigation. Completion is read from MacroChallengeManager rather than from the challenge's own
 * CheckCompletion. Each missing text reference logs a warning and is skipped instead of throwing.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Calnetra
{
    public class ChallengeItemDisplay : MonoBehaviour 
    {
        [SerializeField]
        private Selectable selectable;

        [SerializeField]
        private TextMeshProUGUI descriptionText;

        [SerializeField]
        private TextMeshProUGUI percentageText;

        [SerializeField]
        private TextMeshProUGUI completedText;

        public Selectable Selectable { get { return selectable; } }

        public void SetNavigation(Selectable left, Selectable right, Selectable up, Selectable down)
        {
            // Navigation is a struct, so a copy is edited and then assigned back; changing fields
            // on the property directly would not take effect.
            var navigation = selectable.navigation;

            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnLeft = left;
            navigation.selectOnRight = right;
            navigation.selectOnUp = up;
            navigation.selectOnDown = down;

            selectable.navigation = navigation;
        }

        public void SetText(MacroChallenge challenge)
        {
            if(descriptionText != null)
            {
                descriptionText.text = challenge.ChallengeDescription;
            }
            else
            {
                Debug.LogWarning(string.Format("{0} reference is null!", "descriptionText"));
            }

            if (MacroChallengeManager.IsChallengeComplete(challenge))
            {
                if (percentageText != null)
                {
                    percentageText.gameObject.SetActive(false);
                }
                else
                {
                    Debug.LogWarning(string.Format("{0} reference is null!", "percentageText"));
                }

                if(completedText != null)
                {
                    completedText.gameObject.SetActive(true);
                }
                else
                {
                    Debug.LogWarning(string.Format("{0} reference is null!", "completedText"));
                }
            }
            else
            {
                if (percentageText != null)
                {
                    if (challenge.ReportsProgress())
                    {
                        // The text is progress divided by maximum, times 100, truncated. For
                        // example, 45 out of 60 gives "75% complete", and 2 out of 3 gives 66.
                        percentageText.text = string.Format("{0}% complete", ((int)(((float)challenge.CheckProgress() / challenge.MaximumProgress()) * 100)).ToString());
                    }
                    else
                    {
                        // This text is used for challenges that report no progress, such as
                        // FirstVolley.
                        percentageText.text = "Incomplete";
                    }

                    percentageText.gameObject.SetActive(true);
                }
                else
                {
                    Debug.LogWarning(string.Format("{0} reference is null!", "percentageText"));
                }

                if (completedText != null)
                {
                    completedText.gameObject.SetActive(false);
                }
                else
                {
                    Debug.LogWarning(string.Format("{0} reference is null!", "completedText"));
                }

            }
        }
    }
}
