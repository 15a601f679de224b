/*
 * Converts between world, screen-pixel and canvas coordinates. A world point is projected through
 * a 3D camera, rescaled over that camera's pixel rectangle and mapped into the screen area covered
 * by a UI element, giving pixels counted from the top of the screen. Those pixels can then be
 * placed in a canvas's rect or turned back into a world position along a camera ray.
 */
using System.Linq;
using UnityEngine;

public static class UIExtensions
{
    public static Vector2 WorldPositionToScreenPixels(this Transform transform, Camera worldspaceCamera, Camera uiCamera, RectTransform displayingUIElement)
    {
        return WorldPositionToScreenPixels(transform.position, worldspaceCamera, uiCamera, displayingUIElement);
    }

    public static Vector2 WorldPositionToScreenPixels(this Vector3 worldPoint, Camera worldspaceCamera, Camera uiCamera, RectTransform displayingUIElement)
    {
        var corners = new Vector3[4];
        displayingUIElement.GetWorldCorners(corners);
        // Takes the axis-aligned bounds of the four corners, so a rotated element is treated as
        // its enclosing box.
        var bottomLeft = new Vector3(corners.Min(o => o.x), corners.Min(o => o.y), 0);
        var topRight = new Vector3(corners.Max(o => o.x), corners.Max(o => o.y), 0);

        bottomLeft = uiCamera.WorldToScreenPoint(bottomLeft);
        topRight = uiCamera.WorldToScreenPoint(topRight);

        var vec3 = worldspaceCamera.WorldToScreenPoint(worldPoint);
        // Rescales against the camera's own viewport rather than the full screen: x 640 in a
        // 1280-wide rect at offset 0 gives 0.5, which then lands halfway between the element's
        // left and right screen edges.
        var normalizedX = Utils.ScaleValue(vec3.x - worldspaceCamera.pixelRect.x, 0, worldspaceCamera.pixelWidth, 0, 1);
        var normalizedY = Utils.ScaleValue(vec3.y - worldspaceCamera.pixelRect.y, 0, worldspaceCamera.pixelHeight, 0, 1);

        var displayUpLength = Utils.ScaleValue(normalizedX, 0, 1, bottomLeft.x, topRight.x);
        // Subtracting from Screen.height flips y, so the result counts down from the top of the
        // screen while x still counts from the left.
        var displayDownLength = Screen.height - Utils.ScaleValue(normalizedY, 0, 1, bottomLeft.y, topRight.y);

        return new Vector2(displayUpLength, displayDownLength);
    }

    public static Vector2 ScreenPixelPositionToUI(this Vector2 screenPixelPoint, Canvas uiCanvas)
    {
        var rect = uiCanvas.GetComponent<RectTransform>();
        var bottomLeft = rect.rect;
        var normalizedX = Utils.ScaleValue(screenPixelPoint.x, 0, Screen.width, bottomLeft.xMin, bottomLeft.xMax);
        // yMax and yMin are swapped in the target range, so a top-origin pixel y of 0 maps to the
        // rect's top edge, matching the flipped y produced by WorldPositionToScreenPixels.
        var normalizedY = Utils.ScaleValue(screenPixelPoint.y, 0, Screen.height, bottomLeft.yMax, bottomLeft.yMin);
        return new Vector2(normalizedX, normalizedY);
    }

    public static void MoveToScreenPixelPosition(this RectTransform transform, Canvas uiCanvas, Vector2 screenPixels)
    {
        var uiElementTargetLocalPos = screenPixels.ScreenPixelPositionToUI(uiCanvas);
        transform.anchoredPosition = uiElementTargetLocalPos;
    }

    public static void MoveToScreenPixelPosition(this Transform transform, Vector2 screenPixelCoord, Camera camera3D, float depthFromCameraDistance = -1.0f)
    {
        // Turns the top-origin y back into Unity's bottom-origin screen space before casting the
        // ray. Vector2 is a struct, so the caller's value is unchanged.
        screenPixelCoord.y = Screen.height - screenPixelCoord.y;

        var ray = camera3D.ScreenPointToRay(screenPixelCoord);

        // A negative depth, including the default -1, keeps the object's current distance from the
        // camera, so it slides across the view without moving nearer or farther.
        if (depthFromCameraDistance < 0.0f)
            depthFromCameraDistance = Vector3.Distance(camera3D.transform.position, transform.position);

        transform.position = ray.origin + ray.direction * depthFromCameraDistance;
    }
}
