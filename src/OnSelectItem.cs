// Called when a garage item (part or colour) of the stash grid is selected or dropped on the kart.
public delegate void OnSelectItem(ItemGridElement item);
