/*
 * Asset storing tier names set in the editor; GetName returns the name at the given index.
 */
using UnityEngine;

namespace Calnetra
{
    public class WorldRankTierNames : ScriptableObject
    {
        [SerializeField]
        private string[] names;

        public string GetName(int index)
        {
            return names[index];
        }
    }
}
