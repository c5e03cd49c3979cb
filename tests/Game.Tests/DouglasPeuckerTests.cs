/*
 * Checks DouglasPeuckerReduction with a tolerance of 0.1, first on a bent wall outline and then on
 * a tap of three equal points.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class DouglasPeuckerTests
{
	[Fact]
	public void WallPolylineDropsPointsWithinToleranceAndKeepsCorners()
	{
		var points = new List<Vector2>
		{
			new Vector2(0, 0), new Vector2(1, 0.01f), new Vector2(2, 0), new Vector2(3, 2), new Vector2(4, 0),
		};

		// The point (1, 0.01) lies 0.01 from the chord (0,0)-(2,0), which is under 0.1, so it is
		// the only point dropped.
		List<Vector2> reduced = DouglasPeuckerAlgorithm.DouglasPeuckerReduction(points, 0.1);

		Assert.Equal(new[] { points[0], points[2], points[3], points[4] }, reduced);

		var tap = new List<Vector2> { new Vector2(5, 5), new Vector2(5, 5), new Vector2(5, 5) };
		Assert.Equal(new[] { tap[0], tap[2] }, DouglasPeuckerAlgorithm.DouglasPeuckerReduction(tap, 0.1));
	}
}
