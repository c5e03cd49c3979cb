// Called when the delete button of a chest is pressed (slot index, -1 for a new chest not in a slot).
public delegate void OnDeleteChest(int slotIndex);
