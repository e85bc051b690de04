/*
 * A trigger that passes each entering InventoryItem to its connected inventory and ignores items
 * while unconnected.
 */
using UnityEngine;

namespace Torvalia
{
    [AddComponentMenu("")]
    public class InventoryPickupArea : MonoBehaviour
    {
        private Inventory connectedInventory;



        private void OnTriggerEnter(Collider other)
        {
            InventoryItem item = other.GetComponent<InventoryItem>();
            if(item != null && connectedInventory != null)
            {
                connectedInventory.ItemEnterPickupArea(item);
            }
        }

        public void ConnectInventory(Inventory newConnection)
        {
            // Later connections are ignored until DisconnectInventory clears the current one.
            if(connectedInventory == null)
            {
                connectedInventory = newConnection;
            }
        }
        public void DisconnectInventory()
        {
            connectedInventory = null;
        }
    }
}
