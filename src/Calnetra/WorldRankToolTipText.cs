/*
 * Each frame, rewrites a TextMeshPro tooltip as a header line followed by the name of the current
 * world rank tier and a suffix.
 */
using TMPro;
using UnityEngine;

namespace Calnetra
{
    public class WorldRankToolTipText : MonoBehaviour
    {
        private void Update()
        {
            // The rank level is used directly as the array index, so the names asset needs an
            // entry for every level WorldLevelController can report.
            string rankName = names.GetName(WorldLevelController.CurrentRankData.Level);
            tooltipText.text = string.Format("{0}\n{1}{2}", topLine, rankName, rankSuffix);
        }

        private void Reset()
        {
            // Unity calls Reset in the editor when the component is added or reset, which fills
            // this field from the same object.
            tooltipText = GetComponent<TextMeshProUGUI>(); 
        }

        [SerializeField]
        private TextMeshProUGUI tooltipText = null; 
        [SerializeField]
        private WorldRankTierNames names = null; 

        [SerializeField]
        string topLine = "WORLD RANKING"; 

        [SerializeField]
        string rankSuffix = " TIER"; 
    }
}
