// Called when a chest slot is clicked or a chest is dropped on a slot.
public delegate void OnSelectChest(ChestGridElement chest, int slotIndex);
