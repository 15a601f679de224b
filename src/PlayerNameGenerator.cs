/*
 * Builds random player names by joining two or three distinct syllables drawn from a static pool,
 * which the public entry point fills on first use before delegating to the name builder. A
 * twelve-character budget bounds the joined length.
 */
using UnityEngine;
using System.Collections.Generic;

public static class PlayerNameGenerator {
	
	/// <summary>
	/// Shared pool, filled once and then only read; each name works on a copy.
	/// </summary>
	static List<string> firstNameSyllables = new List<string>();
	
	static void CreateListOfFirstNameSyllables() {

		//nouns
		firstNameSyllables.Add("魔法");
		 firstNameSyllables.Add("魔鬼");
		firstNameSyllables.Add("爵迹");
firstNameSyllables.Add("国王");
		firstNameSyllables.Add("上帝");
		firstNameSyllables.Add("阁下");
		
		//first names
		firstNameSyllables.Add("加姆");
		firstNameSyllables.Add("塔尔");
		firstNameSyllables.Add("彻丽");
		firstNameSyllables.Add("卡姆");
		firstNameSyllables.Add("毁灭");
		firstNameSyllables.Add("可乐");
		firstNameSyllables.Add("甜甜");
		firstNameSyllables.Add("可糖");
		firstNameSyllables.Add("戴迪");
		firstNameSyllables.Add("宇宙");
		firstNameSyllables.Add("银河");
		firstNameSyllables.Add("里尔");
		firstNameSyllables.Add("费蒙");
		firstNameSyllables.Add("朱莉");
		firstNameSyllables.Add("玛卡");
		firstNameSyllables.Add("萨尼");
		firstNameSyllables.Add("猎鹰");
		firstNameSyllables.Add("飞龙");
		firstNameSyllables.Add("话唠");
		firstNameSyllables.Add("多杰");
		firstNameSyllables.Add("詹斯");
		firstNameSyllables.Add("小阮");
		firstNameSyllables.Add("加林");
		firstNameSyllables.Add("女士");
firstNameSyllables.Add("杀手");
		firstNameSyllables.Add("威曼");


	}
	
	/// <summary>
	/// Each pick removes its syllable and any leftover longer than the remaining budget. With
	/// two-character syllables, three picks leave a budget of 6 and a six-character name.
	/// </summary>
	static string CreateNewName() {
		string newName = string.Empty;
		
		// The integer overload excludes the upper bound, so this yields 2 or 3.
		int maxNumberOfLoops = Random.Range(2,4);
		// The copy keeps the shared pool intact and stops a syllable repeating within one name.
		List<string> firstNameSyllablesTemp = new List<string>(firstNameSyllables);
		int maxLength = 12;
		
		for ( int i = 0; i < maxNumberOfLoops; i++ ) {
			int index = Random.Range(0, firstNameSyllablesTemp.Count);
			maxLength -= firstNameSyllablesTemp[index].Length;
			newName += firstNameSyllablesTemp[index];
			firstNameSyllablesTemp.RemoveAt(index);
			
			for ( int j = 0; j < firstNameSyllablesTemp.Count; j++ ) {
				if ( firstNameSyllablesTemp[j].Length > maxLength ) {
					firstNameSyllablesTemp.RemoveAt(j);
					// Steps back so the element shifted into slot j is checked too.
					j--;
				}
			}
			
			if ( firstNameSyllablesTemp.Count <= 0 )
				break;
		}
		
		// Upper-cases only the first character and appends the rest unchanged.
		return newName.Remove(1).ToUpper()+newName.Substring(1);
	}

	public static string GenerateNewPlayerName() {
		
		// The pool is empty only before the first call, so it is filled once.
		if ( firstNameSyllables.Count <= 0 )
			CreateListOfFirstNameSyllables();
		
		return CreateNewName();
	}
}
