/*
 * Resizes the cells of the GridLayoutGroup on the same object so that a fixed number of columns,
 * rows or both fill the RectTransform's current width or height, after padding and spacing are
 * taken out. Start reads the grid's cell size, spacing and padding once. Every later calculation
 * uses those stored values. An axis that is not adjustable keeps the stored cell size.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridLayoutSizeAdjustor : MonoBehaviour
{
    /// <summary>
    /// When true, Update recomputes the cells every frame so they follow changes in the rect's
    /// size. When false, they are computed only once, in Start.
    /// </summary>
    public bool dynamic = false;
    public bool adjustableX = false;
    public bool adjustableY = false;

    /// <summary>
    /// Read only when adjustableY is set. A value of zero divides by zero in float arithmetic,
    /// which gives an infinite or NaN cell height.
    /// </summary>
    public int rows;
    /// <summary>
    /// Read only when adjustableX is set. A value of zero gives an infinite or NaN cell width.
    /// </summary>
    public int columns;

    private float width = 0.0f;
    private float height = 0.0f;

    private GridLayoutGroup gridLayoutGroup;
    private RectTransform rectTransform;

    /// <summary>
    /// The designed cell size is captured in Start. This lets a non-adjustable axis fall back to it
    /// even after earlier runs have overwritten gridLayoutGroup.cellSize with computed values.
    /// </summary>
    private Vector2 cachedCellSize;
    private Vector2 cachedSpacing;
    private RectOffset cachedPadding;

    private void Start()
    {
        gridLayoutGroup = gameObject.GetComponent(typeof(GridLayoutGroup)) as GridLayoutGroup;
        rectTransform = gameObject.GetComponent(typeof(RectTransform)) as RectTransform;

        cachedCellSize = gridLayoutGroup.cellSize;
        cachedSpacing = gridLayoutGroup.spacing;
        cachedPadding = gridLayoutGroup.padding;

        if (adjustableX || adjustableY)
        {
            UpdateGridSizes();
        }
    }

    private void Update()
    {
        if (dynamic)
        {
            if (adjustableX || adjustableY)
            {
                UpdateGridSizes();
            }
        }
    }

    private void UpdateGridSizes()
    {
        float cellWidth = 0.0f;
        float cellHeight = 0.0f;

        width = rectTransform.rect.width;
        height = rectTransform.rect.height;

        if (adjustableX)
        {
            // With width 300, padding 10/10, 4 columns and spacing 5, this gives (280 - 3*5)/4 = 66.25.
            cellWidth = (width - cachedPadding.left - cachedPadding.right - (cachedSpacing.x * (columns - 1))) / columns;
        }
        else
        {
            cellWidth = cachedCellSize.x;
        }

        if (adjustableY)
        {
            // The spacing term is multiplied by the number of gaps between rows.
            cellHeight = (height - cachedPadding.top - cachedPadding.bottom - (cachedSpacing.y * (rows - 1))) / rows;
        }
        else
        {
            cellHeight = cachedCellSize.y;
        }

        gridLayoutGroup.cellSize = new Vector2(cellWidth, cellHeight);
    }
}
