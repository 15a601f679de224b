/*
 * Colour list config: each ColorIds entry holds one Color.
 */
using UnityEngine;

[System.Serializable]
public class ColorSpecs : IListItem<ColorIds>
{
    public Color color;
}

public class ColorConfig : ListConfig<ColorSpecs, ColorIds>
{

}
