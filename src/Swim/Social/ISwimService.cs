using System;

namespace Swim.Social
{
	/// <summary>A service attached to the SDK with SocialSDK.AttachService; it is initialized with the SDK first.</summary>
	public interface ISwimService
	{
		void Initialize(SocialSDK SDK);
	}

	/// <summary>Brings the SDK to its server.</summary>
	public interface ISwimConnectionService : ISwimService
	{
		SocialSDK GetSDKInstance();
		void Connect(ConfigurableSDKSettings Settings);
	}

	/// <summary>Logs the player in through a social network.</summary>
	public interface ISwimLoginService : ISwimService
	{
		void LoginWithFacebook(LoginType LoginType, string FacebookId);
		void Restart(Action afterAction = null);
	}
}
