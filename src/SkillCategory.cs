/*
 * Category asset whose prefix begins its skills' remote attribute paths.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewSkillCategory", menuName = "Config/SkillCategory")]
public class SkillCategory : ScriptableObject
{
    // declared in swrve dashboard
    public string ResourcePrefix;
}
