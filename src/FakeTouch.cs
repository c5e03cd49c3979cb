/*
 * Builds a touch that copies the position, last position, current object and deltas of a real NGUI
 * touch.
 */
using UnityEngine;

public class FakeTouch : UICamera.MouseOrTouch
{
	public FakeTouch( UICamera.MouseOrTouch realTouch ) : base()
	{
		this.pos = realTouch.pos;
		this.lastPos = realTouch.lastPos;
		this.current = realTouch.current;
	    this.delta = realTouch.delta;
		this.totalDelta = realTouch.totalDelta;
	}
}
