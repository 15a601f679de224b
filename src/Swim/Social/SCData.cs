using System;
using Swim.Social.Internal;

namespace Swim.Social
{
	/// <summary>
	/// Base of the SDK's data wrappers: each owns one pointer from the native plugin and gives it back on
	/// Dispose (or, if forgotten, when collected). A wrapper over a zero pointer reads as empty.
	/// </summary>
	public abstract class SCData : IDisposable
	{
		private IntPtr NativePtr;

		protected SCData()
		{
		}

		protected SCData(IntPtr Pointer)
		{
			NativePtr = Pointer;
		}

		internal void Attach(IntPtr Pointer)
		{
			NativePtr = Pointer;
		}

		protected T Native<T>() where T : class
		{
			return NativeHeap.Get<T>(NativePtr);
		}

		public void Dispose()
		{
			NativeHeap.Free(NativePtr);
			NativePtr = IntPtr.Zero;
			GC.SuppressFinalize(this);
		}

		~SCData()
		{
			NativeHeap.Free(NativePtr);
		}

		/// <summary>Wrappers are handed to the native functions as their pointer.</summary>
		public static implicit operator IntPtr(SCData Data)
		{
			return Data == null ? IntPtr.Zero : Data.NativePtr;
		}
	}
}
