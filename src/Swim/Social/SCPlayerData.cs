using System;
using Swim.Social.Internal;

namespace Swim.Social
{
	/// <summary>A player as the server describes them.</summary>
	public class SCPlayerData : SCData
	{
		public SCPlayerData()
		{
		}

		public SCPlayerData(IntPtr Pointer) : base(Pointer)
		{
		}

		public uint AccountId
		{
			get { var P = Native<NativePlayer>(); return P == null ? 0 : P.AccountId; }
		}

		public string PlayerName
		{
			get { var P = Native<NativePlayer>(); return P == null ? null : P.PlayerName; }
		}
	}

	/// <summary>The players named by a scores answer, by account id.</summary>
	public class SCPlayerDataMap : SCData
	{
		public SCPlayerDataMap()
		{
		}

		public SCPlayerDataMap(IntPtr Pointer) : base(Pointer)
		{
		}

		/// <summary>A copy the caller disposes; it reads as empty when the account is not in the map.</summary>
		public SCPlayerData SearchForAccountId(int AccountId)
		{
			var Map = Native<NativePlayerMap>();
			NativePlayer Player = null;
			if (Map != null)
				Map.Players.TryGetValue((uint)AccountId, out Player);
			return new SCPlayerData(NativeHeap.Alloc(Player));
		}
	}

	public class SCNetworkData : SCData
	{
		public byte NetworkType
		{
			get { var N = Native<NativeNetwork>(); return N == null ? (byte)0 : N.NetworkType; }
		}

		public string NetworkId
		{
			get { var N = Native<NativeNetwork>(); return N == null ? null : N.NetworkId; }
		}
	}

	public class SCPackageData : SCData
	{
		public int AccountId
		{
			get { var P = Native<NativePackage>(); return P == null ? 0 : P.AccountId; }
		}

		public string Package
		{
			get { var P = Native<NativePackage>(); return P == null ? null : P.Package; }
		}
	}
}
