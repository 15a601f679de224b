/// <summary>
/// Receives animation events carrying a string parameter and ignores them.
/// </summary>
public class DummyAnimationEvent : UnityEngine.MonoBehaviour
{
	public void AnimationEvent(string param)
	{
        
	}
}
