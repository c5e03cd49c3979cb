// Called when a drag of an item starts.
public delegate void OnDragStartItem();
