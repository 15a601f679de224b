using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Draws a closed outline through Points using a LineRenderer, pushing each point outward along its
/// corner bisector by Offset.
/// </summary>
public class ProceduralOutline : MonoBehaviour
{
    [Tooltip("List of points, clockwise ordered. Last point will be connected to first.")]
    public List<Vector2> Points = new List<Vector2>();

    [Tooltip("Offset of outline strip in vertex normal outside direction")]
    public float Offset = 0f;

    [Tooltip("Thickness of outline strip")]
    public float Thickness = 0.1f;

    [Tooltip("Material used for the outline")]
    public Material Material = default;

    public Func<Vector3, Vector3> DistortionFunction = default;

    // Use this for initialization
    void Start()
    {
        // Fewer than three points cannot form a polygon, so nothing is drawn.
        if (Points.Count < 3)
        {
            return;
        }

        // Find line renderer
        var lr = GetComponent<LineRenderer>();

        if (lr == null)
        {
            lr = gameObject.AddComponent<LineRenderer>();
        }

        var finalPoints = new List<Vector2>();

        // For each point in list, work out outline
        for (int i = 0; i < Points.Count; ++i)
        {
            // Find previous point in outline (loop to end)
            var prevPoint = Points[(i + Points.Count - 1) % Points.Count];

            // Find active point
            var currPoint = Points[i];

            // Find next point in outline (loop to start)
            var nextPoint = Points[(i + 1) % Points.Count];

            // Direction from prev to curr
            var outA = (currPoint - prevPoint).normalized;

            // Direction from curr to next
            var outB = (nextPoint - currPoint).normalized;

            // Cross product (z of result)
            var cross = Vector3.Cross(outA, outB).z;

            // Join output directions into a normalized normal
            var newNormal = (outA - outB).normalized;

            // Flip normal depending on the turn direction
            newNormal *= (cross < 0 ? 1 : -1);

            // Apply outline offset (towards outside) and add to
            finalPoints.Add((Vector2)Points[i] + newNormal * Offset);
        }

        // Close outline
        finalPoints.Add(finalPoints[0]);
        // Repeating the first two points closes the loop and gives the last corner a proper join.
        finalPoints.Add(finalPoints[1]);

        // Assign final positions to the lineRenderer
        lr.positionCount = finalPoints.Count;

        if(DistortionFunction == null)
        {
            lr.SetPositions(finalPoints.Select(x => (Vector3)x).ToArray());
        }
        else
        {
            lr.SetPositions(finalPoints.Select(x => DistortionFunction((Vector3)x)).ToArray());
        }
        

        // Set the LineRenderer's material
        lr.material = Material;

        // Set line thickness
        lr.startWidth = Thickness;
        lr.endWidth = Thickness;

        // Positions are local, so the outline follows the object's transform.
        lr.useWorldSpace = false;
    }
}
