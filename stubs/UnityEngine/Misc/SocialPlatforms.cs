// Stand-in for the Unity engine's social platform interfaces (UnityEngine.SocialPlatforms): the game only imports the namespace; a signed-in user's profile is all it holds.
namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }
}
