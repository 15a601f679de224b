using System;
using Swim.Social.Internal;

namespace Swim.Social
{
	/// <summary>A server config value under its name (no caller reads its fields).</summary>
	public class SCConfigsTypeMap : SCData
	{
	}

	/// <summary>A server event with its time span (no caller reads its fields).</summary>
	public class SCEventData : SCData
	{
	}

	/// <summary>The strings a redis command answered.</summary>
	public class SCStringArray : SCData
	{
		public SCStringArray()
		{
		}

		public SCStringArray(IntPtr Pointer) : base(Pointer)
		{
		}

		/// <summary>A copy that outlives the array; empty when there is none.</summary>
		public string[] GetStrings()
		{
			var S = Native<NativeStrings>();
			return S == null || S.Strings == null ? new string[0] : (string[])S.Strings.Clone();
		}
	}
}
