/*
 * Copies fog colours, radius and shadow colour from a FogSpecs into global shader properties, and
 * re-sends the player position every frame so shaders track it.
 */
using UnityEngine;

public class FogShaderHelper : MonoBehaviour
{
	public Transform player;

	public void SetSpecs(FogSpecs specs)
	{
		Shader.SetGlobalColor("_colorEdge", specs.fogEdge);
		Shader.SetGlobalColor("_colorCenter", specs.fogCenter);
		Shader.SetGlobalFloat("_FogRadius", specs.fogRadius);
		Shader.SetGlobalColor("_ShadowColor", specs.ShadowColor);
		Shader.SetGlobalVector("_playerpos", player.transform.position);
	}
	
	// Update is called once per frame
	void Update()
	{
		Shader.SetGlobalVector("_playerpos", player.transform.position);
	}
}
