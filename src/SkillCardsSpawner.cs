/*
 * Puts a new card from SkillCardPrefab under each existing child slot. The first slot shows
 * DisplayedSkill without stats, and every other slot shows only a frame in a rarity picked at
 * random from Rarities.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillCardsSpawner : MonoBehaviour 
{ 
	public GameObject SkillCardPrefab;
	public Skill DisplayedSkill;
	public List<PriceListIds> Rarities;

	public void Awake()
	{
		int count=transform.childCount;

		for(int i=0; i<count; i++) {
			Transform child=transform.GetChild(i);
			// Passing false keeps the prefab's local position, rotation and scale under the slot.
			GameObject cardGameObject=Instantiate(SkillCardPrefab, child, false);
			cardGameObject.name="SkillCard";
			SkillCardHandler handler=cardGameObject.GetComponent<SkillCardHandler>();

			if(i==0) {
				handler.SetSkillNoStats(DisplayedSkill);
			} else {
				// Integer Random.Range excludes its upper bound, so indices run from 0 to Count-1.
				// Rarities must be non-empty whenever there are two or more slots.
				PriceListIds rarity=Rarities[Random.Range(0, Rarities.Count)];
				handler.SetSkillOnlyRarity(ListConfig<PriceListSpecs, PriceListIds>.getSpecs(rarity));
			}
		}
	}
}
