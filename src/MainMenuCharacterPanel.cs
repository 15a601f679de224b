/*
 * Plays the animator states that show or hide skill selection. The animator is only set in Start,
 * so these calls must come after it.
 */
using UnityEngine;

public class MainMenuCharacterPanel : MonoBehaviour
{
    Animator animator;

	void Start ()
	{
        animator = GetComponent<Animator>();
        animator.enabled = true;
    }
    public void showSkills()
    {
        animator.Play("show_skill_selection");
    }
    public void hideSkills()
    {
        animator.Play("hide_skill_selection");
    }
}
