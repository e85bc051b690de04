/*
 * Shows one stat row. SetText copies a PlayerStatItem's label and value into two text fields, and
 * SetNavigation wires the row's selectable to its neighbours for controller or keyboard movement.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Calnetra
{
    public class PlayerStatItemDisplay : MonoBehaviour
    {
        [SerializeField]
        private Selectable selectable = default;
        [SerializeField]
        private TextMeshProUGUI descriptionText = default;
        [SerializeField]
        private TextMeshProUGUI valueText = default;

        public Selectable Selectable => selectable;

        public void SetNavigation(Selectable left, Selectable right, Selectable up, Selectable down)
        {
            // Navigation is a struct, so a copy is edited and assigned back; explicit mode makes
            // the selectable use only these four neighbours.
            Navigation newNav = selectable.navigation;
            newNav.mode = Navigation.Mode.Explicit;
            newNav.selectOnLeft = left;
            newNav.selectOnRight = right;
            newNav.selectOnUp = up;
            newNav.selectOnDown = down;

            selectable.navigation = newNav;
        }

        public void SetText(PlayerStatItem info)
        {
            // A missing text reference logs a warning and skips that field instead of throwing.
            if (descriptionText != null)
            {
                descriptionText.text = info.DescriptiveName;
            }
            else
            {
                Debug.LogWarning($"{nameof(descriptionText)} reference is null!");
            }

            if (valueText != null)
            {
                valueText.text = info.ValueString;
            }
            else
            {
                Debug.LogWarning($"{nameof(valueText)} reference is null!");
            }
        }
    }
}
