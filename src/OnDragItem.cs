// Called while an item is dragged, with the dragged transform and the collider under the touch.
using UnityEngine;

public delegate void OnDragItem(Transform target, Collider hit);
