using UnityEngine;

namespace Torvalia
{
	/// <summary>
	/// Connects its pickup areas; an item entering one is picked up if it is free. The
	/// IInventoryEvent components on this object are told.
	/// </summary>
	[AddComponentMenu("Torvalia/Inventory")]
	public class Inventory : MonoBehaviour
	{
		[SerializeField]
		private InventoryPickupArea[] pickupAreas = new InventoryPickupArea[0];

		private void Awake()
		{
			foreach (InventoryPickupArea area in pickupAreas)
			{
				area.ConnectInventory(this);
			}
		}

		public void ItemEnterPickupArea(InventoryItem item)
		{
			IInventoryEvent[] receivers = GetComponents<IInventoryEvent>();
			foreach (IInventoryEvent receiver in receivers)
			{
				receiver.OnItemEnterPickupArea(item);
			}

			if (item.CanPickup())
			{
				item.SetInventory(this);
				foreach (IInventoryEvent receiver in receivers)
				{
					receiver.OnItemPickup(item);
				}
			}
		}
	}
}
