/*
 * A component that holds a message text together with the Scoreboard.Mode value it is tied to,
 * both settable in the inspector.
 */
namespace Calnetra
{
    using UnityEngine;

    using TMPro;

    public class ScoreboardMessage : MonoBehaviour
    {
        public Scoreboard.Mode ActiveMode
        {
            get => activeMode;
            set => activeMode = value;
        }

        public TextMeshProUGUI Text => text;

        [SerializeField]
        private TextMeshProUGUI text;

        [SerializeField]
        private Scoreboard.Mode activeMode;
    }
}
