/*
 * Seeds particles from time since level load, then advances them by unscaled frame time whenever
 * time scale is nearly zero.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UnscaledTimeParticle : MonoBehaviour
{
    void Awake()
    {
        GetComponent<ParticleSystem>().randomSeed = (uint)Mathf.RoundToInt(Time.timeSinceLevelLoad * 17);
    }

	void Update ()
    {
        if (Time.timeScale < 0.01f)
        {
            GetComponent<ParticleSystem>().Simulate(Time.unscaledDeltaTime, true, false);
        }
	}
}
