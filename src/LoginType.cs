namespace Swim.Social
{
	// How a Facebook login continues: the first attempt, or after a profile conflict keeping the
	// local or the remote profile.
	public enum LoginType
	{
		Initial = 0,
		ContinueWithLocalProfile,
		ContinueWithRemoteProfile
	}
}
