/*
 * Callbacks for an item entering a pickup area, being picked up, or being dropped.
 */
namespace Torvalia 
{ 
    public interface IInventoryEvent
    {
        void OnItemEnterPickupArea(InventoryItem target);
        void OnItemPickup(InventoryItem target);
        void OnItemDrop(InventoryItem target);
    }
}
