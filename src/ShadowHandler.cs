/*
 * Darkens the player's model and gun while something blocks a ray cast from the player toward
 * RayDir, and fades them back to White when nothing does. Each frame it casts from the collider's
 * center, then eases every renderer's material color toward the chosen target.
 */
using UnityEngine;

public class ShadowHandler : MonoBehaviour
{

	private Color TempColor = new Color(1,1,1,1);
	public Vector3 RayDir;
	public Color ShadowColor;
	public Color White;

	public GameObject Player;
	public GameObject playerGun;

	SkinnedMeshRenderer _playerMeshRenderer;
	private MeshRenderer[] _playerGunRenderers;

	Collider _playerCollider;

	int _layerMask;

	// Use this for initialization
	void Start ()
	{
		_playerGunRenderers = playerGun.GetComponentsInChildren<MeshRenderer>();
		
		_playerCollider = this.GetComponent<Collider> ();

		// The inverted mask lets every layer except InvisibleCollider and Ignore Raycast cast
		// shade.
		_layerMask = 1 << LayerMask.NameToLayer("InvisibleCollider");
		_layerMask |= 1 << LayerMask.NameToLayer("Ignore Raycast");
		_layerMask = ~_layerMask;

	}
	
	// Update is called once per frame
	void Update () {
		// Target point 20 units along RayDir from the collider's center.
		Vector3 RayPos = _playerCollider.bounds.center + RayDir * 20;
			
		if (_playerMeshRenderer == null)
		{
			// The skinned renderer is fetched lazily on the first frame.
			_playerMeshRenderer = Player.GetComponent<SkinnedMeshRenderer> ();
		}

		RaycastHit hit;

		Vector3 yOffset = new Vector3 (0, 0.5f, 0);

		// The direction points slightly above the target point by 0.5, and hits beyond 20 units
		// are ignored.
		if (Physics.Raycast (_playerCollider.bounds.center, RayPos + yOffset - _playerCollider.bounds.center, out hit, 20, _layerMask))
		{
			float distance = Vector3.Distance (_playerCollider.bounds.center, hit.point);
			distance /= 15.0f;
			// The tint offset ends up fixed at 0.4, so the shade color is ShadowColor brightened
			// by 0.4 in each channel, with full alpha.
			distance = (float)0.4;

			TempColor = new Color (ShadowColor.r + distance, ShadowColor.g + distance, ShadowColor.b + distance, 1f);

			// Accessing .material gives each renderer its own material instance. A lerp factor of
			// deltaTime*10 eases the color, so at 60 fps each frame closes about 17% of the
			// remaining gap.
			_playerMeshRenderer.material.color = Vector4.Lerp (_playerMeshRenderer.material.color, TempColor, Time.deltaTime * 10);
			for (int i=0; i<_playerGunRenderers.Length; i++)
			{
				_playerGunRenderers[i].material.color = Vector4.Lerp (_playerGunRenderers[i].material.color, TempColor, Time.deltaTime * 10);
			}
			
			Debug.DrawLine (_playerCollider.bounds.center, hit.point, Color.green, 0.1f);
		}
		else
		{
			_playerMeshRenderer.material.color = Vector4.Lerp (_playerMeshRenderer.material.color, White, Time.deltaTime * 10);
			for (int i=0; i<_playerGunRenderers.Length; i++)
			{
				_playerGunRenderers[i].material.color = Vector4.Lerp (_playerGunRenderers[i].material.color, White, Time.deltaTime * 10);
			}
		}
	}
}
