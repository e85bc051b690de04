/*
 * An immutable payload for a score change: how many points were added, whether to skip feedback
 * effects, and whether combo bonuses apply.
 */
using UnityEngine;

namespace Calnetra
{
    public class ScoreAddData
    {
        public ScoreAddData(int scoreAdded, bool silent = false, bool getsComboBonus = true)
        {
            ScoreAdded = scoreAdded;
            Silent = silent;
            GetsComboBonus = getsComboBonus;
        }

        private ScoreAddData() { }

        public int ScoreAdded { get; private set; }
        public bool Silent { get; private set; }
        public bool GetsComboBonus { get; private set; }
    }
}
