/*
 * Spline control point holding a position, eleven sub-knot slots, and a start distance where -1
 * means not yet computed.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Knot
{
	public Vector3 position;
	public float distanceFromStart = -1;
	public CatmullRomSpline.SubKnot[] subKnots = new CatmullRomSpline.SubKnot[11];
	
	public Knot(Vector3 position)
	{
		this.position = position;
	}
	
	public void Invalidate()
	{
		distanceFromStart = -1;
	}

}
