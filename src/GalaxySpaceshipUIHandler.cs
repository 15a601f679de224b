/*
 * Places the spaceship marker on a planet and keeps it idly moving with two endless coroutines,
 * one tilting or spinning the ship and one swinging its arm.
 */
using System.Collections;
using UnityEngine;

public class GalaxySpaceshipUIHandler : MonoBehaviour
{
    public Transform ShipContainer;
    public Transform RotationArm;

    public void ForceSetPosition(Vector3 targetPosition)
    {
        // A zero position is the no-planet value from ChaptersScrollView.Get3DPlanetPosition;
        // activating the object runs OnEnable, which restarts the idle coroutines.
        bool shouldbeEnabled = !targetPosition.Equals(new Vector3(0, 0, 0));
        gameObject.SetActive(shouldbeEnabled);

        if(shouldbeEnabled)
        {
            transform.position = targetPosition;
        }
    }

    public void SetTargetTransform()
    {

    }

    protected virtual void OnEnable()
    {
        // Rotations are reset each time the object is enabled, because both coroutines stop when
        // it is deactivated and are started again here.
        ShipContainer.transform.localRotation = Quaternion.identity;
        RotationArm.transform.localRotation = Quaternion.identity;
        StartCoroutine(rotateShipCoroutine());
        StartCoroutine(rotateArmCoroutine());
    }

    private IEnumerator rotateShipCoroutine()
    {
        while (true)
        {
            // About 80% of cycles tilt to a random angle within ±30°; the rest spin a full turn.
            // Mathf.Sign returns 1 for 0, so the spin is always ±360. Each 2.9 s tween ends before
            // the 3 s wait does.
            if (Random.Range(0.0f, 1.0f) > 0.2f)
            {
                iTween.RotateTo(ShipContainer.gameObject, new Hashtable() { { "rotation", new Vector3(0, 0, Random.Range(-30.0f, 30.0f)) }, { "time", 2.9f }, { "islocal", true }, { "easetype", iTween.EaseType.easeOutBack } });
            }
            else
            {
                iTween.RotateAdd(ShipContainer.gameObject, new Hashtable() { { "amount", new Vector3(0, 0, Mathf.Sign(Random.Range(-1.0f, 1.0f)) * 360) }, { "time", 2.9f }, { "islocal", true }, { "easetype", iTween.EaseType.easeInOutQuad } });
            }
            
            yield return new WaitForSeconds(3);
        }
    }

    private IEnumerator rotateArmCoroutine()
    {
        while (true)
        {
            // Swings between -20° and 5°; the 4.9 s tween finishes inside the 5 s wait.
            iTween.RotateTo(RotationArm.gameObject, new Hashtable() {{"rotation", new Vector3(0, 0, Random.Range(-20.0f, 5.0f))}, {"time", 4.9f}, {"islocal", true}, {"easetype", iTween.EaseType.easeInOutQuad}});

            yield return new WaitForSeconds(5);
        }
    }
}
