/*
 * On Awake, instantiates the preview prefab under SkillsParent and stores its Skills3DPreview
 * component, replacing any value set in the inspector.
 */
using UnityEngine;

public class Skills3DPreviewManager : MonoBehaviour
{
	public Transform SkillsParent;
	public GameObject Skills3DPrefab;
	public Skills3DPreview Skills3DPreview;

	public void Awake()
	{
		GameObject skills3DPreviewObject=Instantiate(Skills3DPrefab, SkillsParent);
		this.Skills3DPreview=skills3DPreviewObject.GetComponent<Skills3DPreview>();
	}
}
