/*
 * Keeps values of up to eight bytes scattered bit by bit across one BitArray and flags tampering.
 * Each handle owns a 64-bit slot, and memoryMap, a fixed permutation, sends each logical bit to a
 * scattered physical bit. Write stores the bits and refreshes a SHA-1 checksum of the whole array.
 * Read gathers the bits back and recomputes the checksum, so a change made other than through
 * Write sets the static IsCheater flag.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections;
using Debug = UnityEngine.Debug;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

public sealed class MemoryBox
{
	public static bool IsCheater { get; private set; }

	private const int maxVariableSize = sizeof(double);
	private const int bitsInByte = 8;
	private BitArray shuffledMemory;
	private const int seed = 772882;
	private readonly int[] memoryMap;
	private string checkSum = string.Empty;
	private readonly SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();

	public MemoryBox(int variableCount)
	{
		shuffledMemory = new BitArray(variableCount * maxVariableSize * bitsInByte);
		var r = new System.Random(seed);
		// generate map
		memoryMap = Enumerable.Range(0, shuffledMemory.Length).OrderBy(x => r.Next()).ToArray();
		checkSum = CalculateCheckSum();
	}

	private string CalculateCheckSum()
	{
		var bytes = new byte[shuffledMemory.Length/8];
		shuffledMemory.CopyTo(bytes, 0);
		var hash = sha1.ComputeHash(bytes);
		var result = System.Convert.ToBase64String(hash);
		return result;
	}

	public T Read<T>(int handle) where T : struct
	{
		var readBits = new BitArray(new byte[sizeof(double)]);

		for (int i = 0; i < maxVariableSize*bitsInByte; i++)
		{
			// Handle h covers logical bits h*64 to h*64+63, so handle 2 starts at bit 128, and
			// handles must stay below variableCount.
			int index = handle*maxVariableSize*bitsInByte + i;
			var bit = shuffledMemory[memoryMap[index]];
			readBits[i] = bit;
		}

		var bytes = new byte[sizeof(double)];
		readBits.CopyTo(bytes, 0);
		var val = FromByteArray<T>(bytes);
		CheatCheck();
		return val;
	}

	private void CheatCheck()
	{
		var currectSum = CalculateCheckSum();
		if (currectSum != checkSum)
		{
			if (!IsCheater)
			{
				Debug.LogWarning("You are CHEATER!!!");
			}
			IsCheater = true;
		}
	}

	public void Write<T>(int handle, T value) where T : struct
	{
		var bytes = ToByteArray(value);

		for (int i = 0; i < maxVariableSize*bitsInByte; i++)
		{
			int index = handle*maxVariableSize*bitsInByte + i;
			var bit = (bytes[i/bitsInByte] & (1 << (i%bitsInByte))) > 0;
			shuffledMemory[memoryMap[index]] = bit;
		}

		checkSum = CalculateCheckSum();
	}

	private byte[] ToByteArray<T>(T obj)
	{
		var ptr = Marshal.AllocHGlobal(sizeof(double));
		Marshal.StructureToPtr(obj, ptr, false);
		var data = new byte[sizeof(double)];
		Marshal.Copy(ptr, data, 0, sizeof(double));
		Marshal.FreeHGlobal(ptr);
		return data;
	}

	private T FromByteArray<T>(byte[] data)
	{
		var handle = Marshal.AllocHGlobal(sizeof(double));
		Marshal.Copy(data, 0, handle, sizeof(double));
		var val = (T) Marshal.PtrToStructure(handle, typeof (T));
		Marshal.FreeHGlobal(handle);
		return val;
	}
}
