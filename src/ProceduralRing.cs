using UnityEngine;

/// <summary>
/// Draws a horizontal circle of radius Radius on the XZ plane using 48 segments.
/// </summary>
public class ProceduralRing : MonoBehaviour
{
    private LineRenderer lineRenderer;

    private const int outlineQuality = 48;

    [Tooltip("Radius used e.g. in animations, the 'base' radius")]
    public float ReferenceRadius = 1;

    [Tooltip("Current radius of ring")]
    public float Radius = 1;

    [Tooltip("Current thickness of ring")]
    public float Thickness = 0.1f;

    [Tooltip("Current color of ring")]
    public Color Color = Color.white;

    /// <summary>
    /// Starting apart from Radius's default of 1 makes the first Update rebuild the points.
    /// </summary>
    private float prevRadius = 0.1f;

    void OnEnable()
    {
        var lr = GetComponent<LineRenderer>();
        if (lr != null)
        {
            lr.enabled = true;
        }
    }

    void OnDisable()
    {
        var lr = GetComponent<LineRenderer>();
        if (lr != null)
        {
            lr.enabled = false;
        }
    }

    void Start()
    {
        // Always adds a new LineRenderer, so a renderer already on the object is not reused.
        lineRenderer = gameObject.AddComponent<LineRenderer>();
        // One extra point repeats the first one at 360 degrees to close the circle.
        lineRenderer.positionCount = outlineQuality+1;

        for (int i = 0; i <= outlineQuality; ++i)
        {
            float radians = (float)i / (float)outlineQuality * 360 * Mathf.Deg2Rad;

            float x = Mathf.Sin(radians);
            float y = Mathf.Cos(radians);

            lineRenderer.SetPosition(i, new Vector3(x, 0, y) * Radius);
        }
       
        // Create a dummy material with a shader that disregards lighting. There are other, better, ways to do this.
        lineRenderer.material = new Material(Shader.Find("Unlit/ColorOnly"));

        // Assign the desired color to the shader
        lineRenderer.material.SetColor("_Color", Color);

        // Set line thickness
        lineRenderer.widthMultiplier = 0.1f;

        // Use local rendering space
        lineRenderer.useWorldSpace = false;
        transform.localPosition = Vector3.zero;
    }

    void Update()
    {
        // Points are rebuilt only when the radius moves more than 0.01 from the last built value.
        if (Mathf.Abs(Radius - prevRadius) > 0.01) // update rendering exactly and only when radius changes enough to significantly change the image. Could also increase point count for large radii, of course.
        {
            prevRadius = Radius;

            for (int i = 0; i <= outlineQuality; ++i)
            {
                float angle = ((float)i / (float)outlineQuality) * 360 * Mathf.Deg2Rad;
                float x = Mathf.Sin(angle);
                float y = Mathf.Cos(angle);

                lineRenderer.SetPosition(i, new Vector3(x, 0, y) * Radius);
            }
        }

        // Assign color
        lineRenderer.material.SetColor("_Color", Color);

        // Assign thickness
        lineRenderer.widthMultiplier = Thickness;
    }

    public void updateRadius(float value) {
        this.Radius = value;
    }
}
