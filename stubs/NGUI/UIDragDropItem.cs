// Stand-in for NGUI's UIDragDropItem: the game only keeps a reference to one.
using UnityEngine;

public class UIDragDropItem : MonoBehaviour
{
}
