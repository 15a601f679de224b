// Stand-in for the Unity engine's social platform interfaces (UnityEngine.SocialPlatforms): the game only imports the namespace, which needs one type to exist.
namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
    }
}
