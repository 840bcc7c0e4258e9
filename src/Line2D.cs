/*
 * Two-point segment that gives its slope dy/dx and the inverse dx/dy.
 */
using UnityEngine;

public struct Line2D
{
	public Vector2 a;
	public Vector2 b;

	public Line2D(Vector2 a1,Vector2 b1) 
	{
		a = a1;
		b = b1;
	}

	/** Inverse of the slope. */
	public float slopeX {
		get {
			// Equal coordinates divide by zero, giving infinity or NaN.
			if (b.y > a.y) return (b.x - a.x) / (b.y - a.y);
			else return (a.x - b.x) / (a.y - b.y);
		} 
	}

	public float slope {
		get {
			if (b.x > a.x) return (b.y - a.y) / (b.x - a.x);
			else return (a.y - b.y) / (a.x - b.x);
		}
	}
}
