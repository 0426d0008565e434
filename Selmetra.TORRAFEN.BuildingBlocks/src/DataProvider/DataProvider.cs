/*
 * Holds the provider's bytes in a MemoryStream, setting the stream position before every read and
 * every append.
 */
using System;
using System.IO;

namespace Selmetra.TORRAFEN.BuildingBlocks.DataProvider;

internal class DataProvider : AbstractDataProvider
{
	private MemoryStream buf = new MemoryStream();

	public override byte ReadByte(int position)
	{
		this.buf.Position = position;
		// Past the end, ReadByte returns -1, which this cast turns into 255.
		return (byte)this.buf.ReadByte();
	}

	public override int GetLength()
	{
		return (int)this.buf.Length;
	}

	public override byte[] ReadBytes(int position, int count)
	{
		// A position at or past the end gives null, not an empty array.
		if (position >= this.buf.Length)
		{
			return null;
		}

		// The count is cut to what is left: with 10 bytes, position 8 and count 5, 2 bytes come
		// back.
		count = System.Math.Min(count, (int)(this.buf.Length - position));
		byte[] result = new byte[count];
		this.buf.Position = position;
		this.buf.Read(result, 0, count);
		return result;
	}

	protected override void AppendBytes(byte[] bytes)
	{
		AppendBytes(bytes, 0, bytes.Length);
	}

	protected override void ClearBytes()
	{
		// Clearing swaps in a new stream instead of truncating the old one.
		this.buf = new MemoryStream();
	}

	protected override void AppendBytes(byte[] bytes, int offset, int count)
	{
		// Reads move the position, so each append seeks to the end first.
		this.buf.Position = this.buf.Length;
		this.buf.Write(bytes, offset, count);
	}
}
