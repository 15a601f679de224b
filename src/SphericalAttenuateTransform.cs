/*
 * Places the output transform at the source position, lowered by up to 180 units in proportion to
 * the square of the source's distance from the player, with the distance capped at 225 units.
 */
using UnityEngine;


public class SphericalAttenuateTransform : MonoBehaviour
{
    public Transform sourceTransform;
    public Transform outputTransform;

    // Attenuation !
    const float _RADIUS = 225f;
    const float _ATTENUATE = 180f;

    void Update()
    {
        Vector3 robotWorldPosition = LevelController.Instance.player.transform.position;
        Vector3 sourcePosition = sourceTransform.position;

        // Get spherical coordinates
        float distance = Vector3.Distance(sourcePosition, robotWorldPosition);
        float r = Mathf.Min(distance, _RADIUS) / _RADIUS;

        // Attenuate in the method requested
        sourcePosition.y -= r * r * _ATTENUATE;

        outputTransform.position = sourcePosition;
    }
}
