using System;
using Swim.Social.Internal;

namespace Swim.Social
{
	/// <summary>A message between players, or from the server; the title is the topic it was sent under.</summary>
	public class SCMessage : SCData
	{
		public SCMessage()
		{
		}

		public SCMessage(IntPtr Pointer) : base(Pointer)
		{
		}

		public string Title
		{
			get { var M = Native<NativeMessage>(); return M == null ? null : M.Topic; }
		}

		public string Body
		{
			get { var M = Native<NativeMessage>(); return M == null ? null : M.Body; }
		}

		/// <summary>Durable messages wait in the inbox; the others reach only a player online.</summary>
		public bool IsDurable
		{
			get { var M = Native<NativeMessage>(); return M != null && M.IsDurable; }
		}

		public static DataArray<SCMessage> ConstructArray()
		{
			return DataArray<SCMessage>.ConstructEmpty();
		}

		public static void AddMessageToArray(DataArray<SCMessage> Messages, string Topic, string Body, bool IsDurable)
		{
			Messages.AddElement(new NativeMessage { Topic = Internal.Utils.NotNullString(Topic), Body = Internal.Utils.NotNullString(Body), IsDurable = IsDurable });
		}
	}
}
