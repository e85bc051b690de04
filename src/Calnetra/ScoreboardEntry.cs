/*
 * Fills one scoreboard row. Each serialized StyleGroup holds texts and extra objects for one
 * Style, and SetValues shows only the group whose Style matches while hiding the others. The rank
 * level and progress for the chevron Animator are cached in fields and pushed every frame by
 * Update while the Animator is active.
 */
namespace Calnetra
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using UnityEngine;
    using UnityEngine.UI;

    using TMPro;

    public class ScoreboardEntry : MonoBehaviour
    {
        public enum Style
        {
            Self,
            Other
        }

        /// <summary>
        /// A serialized bundle of the UI elements used when the row is drawn in one Style.
        /// </summary>
        [System.Serializable]
        private struct StyleGroup
        {
            public Style Style => style;

            public TextMeshProUGUI PositionText => positionText;
            public TextMeshProUGUI NameText => nameText;
            public TextMeshProUGUI ScoreText => scoreText;
            /// <summary>
            /// Wraps the list in a new read-only view on each access.
            /// </summary>
            public ReadOnlyCollection<GameObject> ToggleObjects => toggleObjects.AsReadOnly();

            [SerializeField]
            private Style style;

            [SerializeField]
            private TextMeshProUGUI positionText;
            [SerializeField]
            private TextMeshProUGUI nameText;
            [SerializeField]
            private TextMeshProUGUI scoreText;

            [SerializeField]
            private List<GameObject> toggleObjects;
        }

        public Selectable Selectable => selectable;

        [SerializeField]
        private List<StyleGroup> styleGroups;

        [SerializeField]
        private Selectable selectable;
		
        [SerializeField]
        private Animator chevronAnimator;

        /// <summary>
        /// These cached values are applied in Update rather than at assignment time.
        /// </summary>
        private int levelValue;
        private float progressValue;

        /// <summary>
        /// localPosition is zero-based and displayed plus one, so 0 shows as "1 :". worldPosition
        /// and score feed the rank lookup, whose Level is stored plus one.
        /// </summary>
        public void SetValues(int localPosition, int worldPosition, string name, int score, Style style)
        {
            foreach (var styleGroup in styleGroups)
            {
                var activate = styleGroup.Style == style;

                if (activate)
                {
                    if (styleGroup.PositionText != null)
                        styleGroup.PositionText.text = $"{(localPosition + 1).ToString()} :";

                    if (styleGroup.NameText != null)
                        styleGroup.NameText.text = name;

                    if (styleGroup.ScoreText != null)
                        styleGroup.ScoreText.text = score.ToString("N0");

                    if (chevronAnimator != null)
                    {
                        var rank = WorldLevelController.GetRankData(worldPosition, score);

                        levelValue = rank.Level + 1;
                        progressValue = rank.Progress;

                    }

                }

                // Toggle objects and texts are switched on only for the group whose Style matches,
                // and off for every other group.
                foreach (var toggleObject in styleGroup.ToggleObjects)
                    toggleObject.SetActive(activate);

                styleGroup.PositionText.gameObject.SetActive(activate);
                styleGroup.NameText.gameObject.SetActive(activate);
                styleGroup.ScoreText.gameObject.SetActive(activate);
            }
        }

        /// <summary>
        /// Empties the texts of every group without changing which objects are active, and zeroes
        /// the cached chevron values.
        /// </summary>
        public void ClearValues()
        {
            foreach (var styleGroup in styleGroups)
            {
                if (styleGroup.PositionText != null)
                    styleGroup.PositionText.text = string.Empty;

                if (styleGroup.NameText != null)
                    styleGroup.NameText.text = string.Empty;

                if (styleGroup.ScoreText != null)
                    styleGroup.ScoreText.text = string.Empty;

				levelValue = 0;
                progressValue = 0;
            }
        }


        /// <summary>
        /// The cached values are reapplied every frame while the chevron is active in the
        /// hierarchy.
        /// </summary>
        private void Update() 
        {
            if (chevronAnimator != null && chevronAnimator.gameObject.activeInHierarchy)
            {
                chevronAnimator.SetInteger("Level", levelValue);
                chevronAnimator.SetFloat("Progress", progressValue);
            }
        }
    }
}
