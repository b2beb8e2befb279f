using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Builds a cubic Bezier curve from four control points, with A as the start and D as the end; B
/// and C pull the curve but are not on it.
/// </summary>
public static class BezierCurve
{
    public static void GetBezierCurve(Vector3 A, Vector3 B, Vector3 C, Vector3 D, List<Vector3> curvePoints)
    {
        // Change increment number to lower if want better look
        float increment = 0.1f;

        // The caller's list is reused and cleared, so each call replaces the points instead of
        // adding to them.
        curvePoints.Clear();
        // Increment t for additional points along the curve
        for (float t = 0f; t <= 1f; t += increment)
        {
            Vector3 point = DeCasteljausAlgorithm(A, B, C, D, t);    // Calculate the points along the curve
            curvePoints.Add(point);                                  // Add those points to the list
        }
        // Add the final destination point to the line
        curvePoints.Add(D);
    }

    // Calculations of a Bezier Curve
    private static Vector3 DeCasteljausAlgorithm(Vector3 A, Vector3 B, Vector3 C, Vector3 D, float t)
    {
        // Get the inverse of t to find where on the line we are (i.e. closer to A or D)       
        float u = 1f - t;

        Vector3 AB = u * A + t * B;
        Vector3 BC = u * B + t * C;
        Vector3 CD = u * C + t * D;

        // Each pass blends neighbouring points again, so three linear passes give the cubic point.
        Vector3 ABBC = u * AB + t * BC;
        Vector3 BCCD = u * BC + t * CD;

        Vector3 ABBCBCCD = u * ABBC + t * BCCD;

        // Return the interpolated point on the curve
        return ABBCBCCD;
    }
}
