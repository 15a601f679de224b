/*
 * Wraps a NativeArray held on NativeHeap. Internal code builds one with ConstructEmpty and
 * AddElement, and readers get each element as a new T attached to a heap entry of its own.
 */
using System;
using Swim.Social.Internal;

namespace Swim.Social
{
	/// <summary>
	/// A native array of SDK data. Elements are read as copies that the caller disposes.
	/// </summary>
	public class DataArray<T> : SCData where T : SCData, new()
	{
		public DataArray(IntPtr Pointer) : base(Pointer)
		{
		}

		public int Length
		{
			get
			{
				var Array = Native<NativeArray>();
				// When no native array is behind this object, the length is 0 rather than an
				// error.
				return Array == null ? 0 : Array.Items.Count;
			}
		}

		public T GetArrayElementCopy(int Index)
		{
			var Array = Native<NativeArray>();
			if (Array == null || Index < 0 || Index >= Array.Items.Count)
				throw new IndexOutOfRangeException("DataArray index " + Index + " out of range (" + Length + ")");
			var Element = new T();
			// Each call makes a new T and allocates a heap entry for the item, so reading one
			// index twice gives two separate objects.
			Element.Attach(NativeHeap.Alloc(Array.Items[Index]));
			return Element;
		}

		internal static DataArray<T> ConstructEmpty()
		{
			return new DataArray<T>(NativeHeap.Alloc(new NativeArray()));
		}

		internal void AddElement(object Record)
		{
			var Array = Native<NativeArray>();
			// Unlike Length, adding to an array that is no longer there throws.
			if (Array == null)
				throw new ObjectDisposedException("DataArray");
			Array.Items.Add(Record);
		}
	}
}
