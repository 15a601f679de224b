/*
 * Activates only the planet mesh whose type matches the mission's planet type and hides every
 * other mesh in the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlanetDetails3DPreview : MonoBehaviour
{
	public List<PlanetMesh> PlanetMeshes;

	public void SetMission(Mission mission)
	{
		for (int i = 0; i < this.PlanetMeshes.Count; i++)
		{
			PlanetMesh planetMesh = this.PlanetMeshes[i];
			planetMesh.Mesh.gameObject.SetActive(this.PlanetMeshes[i].PlanetType == mission.PlanetType);
		}
	}
}
