/*
 * Compresses and decompresses bytes with back-references into earlier output. The header is two
 * magic bytes and a 24-bit little-endian uncompressed size. After it come literal runs and
 * two-byte references. Encode always writes the current magic number with 5 length bits. Decode
 * also accepts an older magic number that uses 6 length bits. Both call initLzParams first, which
 * sets the static fields that the match search and the bit packing read, so those fields always
 * reflect the format set last.
 */
using System.Linq;
using UnityEngine;

public static class LZPacker
{
	// base compression: arrange data in the following format: [2 bytes - magic number][3 bytes - uncompressed size][compressed data]....
	// [1 byte - code][extra bytes (according to code)]
	//		if code & 0x80 == 0 - then all [code+1] bytes are uncompressed, ex. (for code=12) [0C][xxxxxxxxxxxxx....] - 0C = 00001100 => 0 + (12 + 1) bytes - t.e. 13 bytes
	//		if code & 0x80 != 0 - repeat word and insert it in the stream, the number of length bits depends on the format version (magic number)


	public const int LZ_MAGIC_NUMBER = 30857;
	private const int LZ_LENGTH_BITS = 5;
	private const int LZ_MIN_WORD_LENGTH = 3;

	private const int LZ_MAGIC_NUMBER_SAVE_VERSION_1 = 30855;
	private const int LZ_LENGTH_BITS_SAVE_VERSION_1 = 6;
	private const int LZ_MIN_WORD_LENGTH_SAVE_VERSION_1 = 3;

	#region Private methods
	private static int lzLengthBits;
	private static int lzLengthMask;

	private static int lzMaxDistance;
	private static int lzMinWordLength;
	private static int lzMaxWorldLength;

	private static void initLzParams(int lengthBits, int minWordLength)
	{
		lzLengthBits = lengthBits;
		lzMinWordLength = minWordLength;

		// A reference keeps 15 bits for distance plus length, so distance gets 15 - lengthBits
		// bits. With 5 bits the mask is 31, the distance is under 1024, and the longest word is 32
		// + 3 - 2 = 33.
		lzLengthMask = (1 << lzLengthBits) - 1;
		lzMaxDistance = (1 << (15 - lzLengthBits));
		lzMaxWorldLength = (1 << lzLengthBits) + lzMinWordLength - 2;
	}

	/// <summary>
	/// Tries each start from searchFrom to searchTo - minMatchLength. It returns the first start
	/// that matches the full pattern, or else the earliest start of the longest partial match, or
	/// -1 if none reaches minMatchLength. A match may run past searchTo into the pattern itself.
	/// </summary>
	private static int FindLongestMatch(byte[] buffer, int searchFrom, int searchTo, int patternPosition, int patternLength, int minMatchLength,
		out int matchLength)
	{
		int bestMatchLen = minMatchLength - 1;
		int bestMatchStart = -1;
		int i;

		for (int j = searchFrom; j <= searchTo - minMatchLength; j++)
		{
			for (i = 0; i < patternLength && buffer[j + i] == buffer[patternPosition + i]; i++)
				;

			if (i >= patternLength)
			{
				matchLength = patternLength;
				return j;
			}
			else
				if (i > bestMatchLen)
			{
				bestMatchLen = i;
				bestMatchStart = j;
			}
		}

		matchLength = bestMatchLen;
		return bestMatchStart;
	}

	private static int DecodeFailed(out byte[] outputBuffer)
	{
		outputBuffer = new byte[0];

		return 0;
	}

	#endregion
	#region Public methods

	public static int Encode(byte[] inputBuffer, int inputBufferSize, out byte[] outputBuffer)
	{
		int offset = 0;

		int uncompressedLength = 0;

		initLzParams(LZ_LENGTH_BITS, LZ_MIN_WORD_LENGTH);

		int minMatchLength;
		int patternLength, matchLength;
		int compressedLength;
		int matchStart;
		int searchFrom, matchPos;
		int i;

		// The worst case is all literals, which costs one code byte per 128 input bytes, plus the
		// 5-byte header and one spare byte.
		int outputBufferSize = 6 + (int)(inputBufferSize * 129f / 128f);
		outputBuffer = new byte[outputBufferSize];

		outputBuffer[offset++] = (LZ_MAGIC_NUMBER & 0x00FF);
		outputBuffer[offset++] = (LZ_MAGIC_NUMBER >> 8) & 0x00FF;

		outputBuffer[offset++] = (byte)((inputBufferSize)& 0x00FF);
		outputBuffer[offset++] = (byte)((inputBufferSize >> 8) & 0x00FF);
		outputBuffer[offset++] = (byte)((inputBufferSize >> 16) & 0x00FF);

		for (int j = 0; j < inputBufferSize; j++)
		{
			// With no literals pending, two literal bytes would need their own code byte, so a
			// 2-byte reference is already shorter.
			minMatchLength = (uncompressedLength <= 0 ? lzMinWordLength - 1 : lzMinWordLength);
			patternLength = Mathf.Min(inputBufferSize - j, lzMaxWorldLength);


			if (patternLength >= minMatchLength)
			{
				// The window reaches back lzMaxDistance - 1 bytes so the distance fits its bits.
				searchFrom = Mathf.Max(0, j - (lzMaxDistance - 1));

				matchStart = FindLongestMatch(inputBuffer, searchFrom, j, j, patternLength, minMatchLength, out matchLength);

				if (matchStart >= 0)
				{
					if (uncompressedLength > 0)
					{
						outputBuffer[offset++] = (byte)(uncompressedLength - 1);

						for (i = 0; i < uncompressedLength; i++)
							outputBuffer[offset++] = inputBuffer[j - uncompressedLength + i];

						uncompressedLength = 0;
					}

					matchPos = j - matchStart;

					// Example with distance 200 and length 10: the first byte is 72 | 0x80 = 0xC8,
					// and the second is (1 << 5) | (10 - 2) = 40.
					outputBuffer[offset++] = (byte)((matchPos & (0x7f)) | 0x80);

					outputBuffer[offset] = (byte)(((matchPos >> 7) << lzLengthBits) & (~lzLengthMask));
					outputBuffer[offset++] |= (byte)(((matchLength - (LZ_MIN_WORD_LENGTH - 1))) & lzLengthMask);

					// Skips the matched bytes. The loop's j++ covers the last one.
					j += matchLength - 1;

					continue;
				}
			}

			uncompressedLength++;

			// Code 127 is the largest literal count below the 0x80 flag, so 128 pending bytes are
			// flushed at once. Here j is the run's last byte, which is why the index counts from
			// 1: it covers j - 127 through j.
			if (uncompressedLength >= 128)
			{
				outputBuffer[offset++] = (byte)(uncompressedLength - 1);

				for (i = 1; i <= uncompressedLength; i++)
					outputBuffer[offset++] = inputBuffer[j - uncompressedLength + i];

				uncompressedLength = 0;
			}
		}

		// Writes any literals still pending at the end of the input.
		if (uncompressedLength > 0)
		{
			outputBuffer[offset++] = (byte)(uncompressedLength - 1);

			for (i = 0; i < uncompressedLength; i++)
			{
				outputBuffer[offset++] = inputBuffer[inputBufferSize - uncompressedLength + i];
			}
		}

		compressedLength = offset;

		return compressedLength;
	}


	public static int Decode(byte[] inputBuffer, int inputBufferSize, out byte[] outputBuffer)
	{
		int offset = 0;

		if (inputBuffer == null || inputBufferSize < 0 || inputBufferSize > inputBuffer.Length)
		{
			return DecodeFailed(out outputBuffer);
		}

		if (inputBufferSize >= 5 &&
			 inputBuffer[0] == (LZ_MAGIC_NUMBER_SAVE_VERSION_1 % 256) &&
			 inputBuffer[1] == (LZ_MAGIC_NUMBER_SAVE_VERSION_1 >> 8))
		{
			// The older magic number selects 6 length bits. The stored length still adds 2 when
			// decoded.
			initLzParams(LZ_LENGTH_BITS_SAVE_VERSION_1, LZ_MIN_WORD_LENGTH_SAVE_VERSION_1);
		}
		else if (inputBufferSize >= 5 &&
			 inputBuffer[0] == (LZ_MAGIC_NUMBER % 256) &&
			 inputBuffer[1] == (LZ_MAGIC_NUMBER >> 8))
		{
			initLzParams(LZ_LENGTH_BITS, LZ_MIN_WORD_LENGTH);
		}
		else
		{
			outputBuffer = new byte[0];

			return 0;
		}

		int uncompressedLength = inputBuffer[2] | (inputBuffer[3] << 8) | (inputBuffer[4] << 16);

		// each code byte expands to at most 128 output bytes
		if (uncompressedLength > (long)(inputBufferSize - 5) * 128)
		{
			return DecodeFailed(out outputBuffer);
		}

		outputBuffer = new byte[uncompressedLength];

		for (int i = 5; i < inputBufferSize; i++)
		{
			if ((inputBuffer[i] & 0x80) == 0)
			{
				int uncompressedWordLength = inputBuffer[i] + 1;

				// A code at i with n literals needs i + n < inputBufferSize, and the output must
				// have room for them.
				if (i + uncompressedWordLength >= inputBufferSize || offset + uncompressedWordLength > uncompressedLength)
				{
					return DecodeFailed(out outputBuffer);
				}

				for (int j = 0; j < uncompressedWordLength; j++)
				{
					outputBuffer[offset++] = inputBuffer[++i];
				}
			}
			else
			{
				if (i + 1 >= inputBufferSize)
				{
					return DecodeFailed(out outputBuffer);
				}

				int matchPos = (inputBuffer[i] & 0x7f) |
									((inputBuffer[++i] & (~lzLengthMask)) >> lzLengthBits << 7);

				int matchLength = ((inputBuffer[i] & lzLengthMask) + (LZ_MIN_WORD_LENGTH - 1));

				// A negative matchStart means the distance reaches before the start of the output.
				int matchStart = offset - matchPos;

				if (matchStart < 0 || offset + matchLength > uncompressedLength)
				{
					return DecodeFailed(out outputBuffer);
				}

				// Copying byte by byte lets a reference overlap its own output. Distance 1 with
				// length 5 repeats the previous byte five times.
				for (int j = 0; j < matchLength; j++)
				{
					outputBuffer[offset++] = outputBuffer[matchStart + j];
				}
			}
		}

		// Returns the bytes actually written, which can be fewer than the header size if the input
		// stops early.
		return offset;
	}
	#endregion
}
