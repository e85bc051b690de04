/*
 * Holds an item's unit count and the inventory it belongs to; the item can be picked up only while
 * no inventory is set.
 */
using UnityEngine;

namespace Torvalia
{
    [AddComponentMenu("Torvalia/Inventory Item")]
	public class InventoryItem : MonoBehaviour
    {
        private Inventory currentInventory;

        [SerializeField]
        private int units = 1;


        /// <summary>
        /// Negative inspector values read as zero, so -3 becomes 0.
        /// </summary>
        private void ClampUnits()
        {
            units = Mathf.Max(units, 0);
        }
        public int GetUnits()
        {
            ClampUnits();
            return units;
        }

        public bool CanPickup()
        {
            return currentInventory == null;
        }
        public void SetInventory(Inventory newInventory)
        {
            currentInventory = newInventory;
        }
    }
}
