/*
 * Holds the name and points Text for one top-player row.
 */
using UnityEngine;
using UnityEngine.UI;

public class LiveEventTopPlayerObject : MonoBehaviour
{
    public Text Name;
    public Text Points;
}
