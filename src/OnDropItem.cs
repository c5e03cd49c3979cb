// Called when a dragged item is dropped, with the collider it was dropped on.
using UnityEngine;

public delegate void OnDropItem(Collider dropArea);
