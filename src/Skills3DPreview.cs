/*
 * Shows a 3D preview of the chosen skill. A non-passive skill that has a model activates its entry
 * from Skill3dModels and hides the others, plays a scale-in tween, and uses the hologram material
 * when locked. A passive skill instead shows the pioneer character, recolors it the same way, and
 * fires an animator trigger named after the skill Id. Awake initializes each Skill3DModel's
 * renderer cache before any SetMaterial call. An optional ObjectInputRotator, set through
 * SetInputRotator, is retargeted to the model being shown.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Skill3DModel
{
	public Skill Skill;
	public GameObject Model;

	/// <summary>
	/// This cache is filled by Initialize. SetMaterial depends on it, including renderers on child
	/// objects.
	/// </summary>
	private Renderer[] renderers;

	public void Initialize()
	{
		renderers = Model.GetComponentsInChildren<Renderer>(); 
	}

	public void SetMaterial(Material material)
	{
		for(int i = 0; i < renderers.Length; i++) {
			renderers[i].material = material;
		}
	}
}

public class Skills3DPreview : MonoBehaviour
{
	public List<Skill3DModel> Skill3dModels;
	public Animator pioneer;

	private Material lockedMaterial;
	private Material unlockedMaterial;
	private ObjectInputRotator objectInputRotator;

	protected virtual void Awake()
	{
		for(int i=0; i<Skill3dModels.Count; i++) {
			Skill3dModels[i].Initialize();
		}

		// Copied with new Material so the color tint does not alter the loaded asset. The unlocked
		// material is used exactly as loaded.
		lockedMaterial=new Material(Resources.Load("Models/Materials/m_hologram_no_rim") as Material);
		lockedMaterial.color=new Color(0.15f, 0.83f, 1f);
		unlockedMaterial=Resources.Load("Materials/PlayerMaterialForUI") as Material;
	}

	public void SetSkill(Skill skill, bool likeUnlock=false)
	{
		Skill3DModel foundModel=findModel(skill);
		PioneerSkills pioneerSkills = GameData.Instance.getSkills();

		// A non-passive skill with no model ends with every model hidden, because findModel has
		// already deactivated them all, and the pioneer is left as it was.
		if(foundModel!=null && skill.Category != pioneerSkills.PassiveSkill) {
			showGearOrWeaponModel(foundModel, skill, likeUnlock);
		} else if(skill.Category == pioneerSkills.PassiveSkill) {
			showPasiveSkillsModel(skill);
		}
	}

	private Skill3DModel findModel(Skill skill)
	{
		Skill3DModel foundModel=null;

		for(int i=0; i<Skill3dModels.Count; i++) {
			bool found=Skill3dModels[i].Skill==skill;

			if(found) {
				foundModel=Skill3dModels[i];
			}

			// Every model is toggled, so only the entries matching the skill stay active. If the
			// skill appears twice, both stay active and the later entry is returned.
			Skill3dModels[i].Model.SetActive(found);
		}

		return foundModel;
	}

	private void showPasiveSkillsModel(Skill skill) 
	{
		bool isLocked=skill.IsLocked();
		var renderers = pioneer.GetComponentsInChildren<Renderer>();
		foreach(var renderer in renderers) {
			renderer.material = isLocked?lockedMaterial:unlockedMaterial;
		}
		pioneer.transform.parent.gameObject.SetActive(true);

		// The trigger name is the skill Id, so the animator needs a trigger with that exact name.
		pioneer.SetTrigger(skill.Id);
	}

	private void showGearOrWeaponModel(Skill3DModel foundModel, Skill skill, bool fromRankPanel) 
	{
		// The scale is reset and any running tween is stopped first, so a quick re-selection
		// starts again from full size. The model then grows from 0.5 to 1 over 0.25 s.
		foundModel.Model.transform.localScale=Vector3.one;
		iTween.Stop(foundModel.Model);
		iTween.ScaleFrom(foundModel.Model, iTween.Hash("scale", Vector3.one*0.5f, "time", 0.25f, "easeType", iTween.EaseType.easeOutBack, "delay", 0.02f));

		bool isLocked=skill.IsLocked();

		// A true likeUnlock shows a locked skill with the unlocked material.
		foundModel.SetMaterial(isLocked && !fromRankPanel?lockedMaterial:unlockedMaterial);
		pioneer.transform.parent.gameObject.SetActive(false);

		if(objectInputRotator) {
			objectInputRotator.setTarget(foundModel.Model);
		}
	}

	public void SetInputRotator(ObjectInputRotator objectInputRotator)
	{
		this.objectInputRotator=objectInputRotator;
	}
}
