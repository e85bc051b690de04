/*
 * A selectable point on the score histogram that shows its score as text and draws above
 * neighbouring points while selected, through an Animator flag and the canvas sorting order. It
 * selects itself when the pointer enters, so mouse hover and keyboard or controller navigation
 * share one path. ScoreHistogram creates, fills and places these points.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using UnityEngine.EventSystems;

namespace Calnetra
{
    public class HistogramPoint : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler
    {
        public Selectable TargetSelectable
        {
            get
            {
                return selectable;
            }
        }

        public int Score
        {
            get
            {
                return score;
            }

            set
            {
                score = value;
                // N0 formats with group separators and no decimals in the current culture, e.g.
                // 12345 shows as 12,345 under en-US.
                scoreText.text = score.ToString("N0");
            }
        }

        public int TimeStamp
        {
            get
            {
                return timeStamp;
            }

            set
            {
                timeStamp = value;
            }
        }

        [SerializeField]
        private Animator targetAnimator;

        [SerializeField]
        private Selectable selectable;

        [SerializeField]
        private TextMeshProUGUI scoreText;

        [SerializeField]
        private Canvas canvas;

        private int timeStamp;
        private int score;

        public void OnSelect(BaseEventData eventData)
        {
            targetAnimator.SetBool("Selected", true);
            // Sorting order 2 while selected, against 1 otherwise, draws the selected point over
            // its neighbours.
            canvas.sortingOrder = 2;
        }

        public void OnDeselect(BaseEventData eventData)
        {
            targetAnimator.SetBool("Selected", false);
            canvas.sortingOrder = 1;
        }

        public void SetPosition(Vector2 positionRelativeToCenter)
        {
            targetAnimator.SetFloat("relativePositionX", positionRelativeToCenter.x);
            targetAnimator.SetFloat("relativePositionY", positionRelativeToCenter.y);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            TargetSelectable.Select();
        }
    }
}
