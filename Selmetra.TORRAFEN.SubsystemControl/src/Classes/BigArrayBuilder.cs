/*
 * Collects bytes into a list of fixed-size chunks so that growing never copies earlier data, then
 * concatenates them once in ToArray. Only the current chunk can be partly filled; every chunk
 * moved into the list is full.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
	public class BigArrayBuilder
	{
		readonly int bufSize;
		byte[] buf;
		int bufPos = 0;

		readonly List<byte[]> bufs = new List<byte[]>();

		public BigArrayBuilder(int bufSize = 1000000)
		{
			this.bufSize = bufSize;

			AllocNextBuf();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Add(byte[] array)
		{
			Add(array, 0, array.Length);
		}

		public void Add(byte[] array, int offset, int count)
		{
			// A new chunk is allocated only when another byte must be written, so a full current
			// chunk stays current. With bufSize 4, adding 10 bytes leaves two listed chunks and
			// bufPos 2, giving Count 10.
			while(count > 0)
			{
				if(bufPos == bufSize || buf == null)
					AllocNextBuf();

				int bytesToCopy = bufSize - bufPos;
				if(count < bytesToCopy)
					bytesToCopy = count;

				Array.Copy(array, offset, buf, bufPos, bytesToCopy);

				bufPos += bytesToCopy;
				offset += bytesToCopy;
				count -= bytesToCopy;
			}
		}

		void AllocNextBuf()
		{
			if(buf != null)
				bufs.Add(buf);

			buf = new byte[bufSize];
			bufPos = 0;
		}


		public int Count
		{
			get
			{
				return bufs.Count * bufSize + bufPos;
			}
		}


		public void Clear()
		{
			bufs.Clear();
			buf = null;
			bufPos = 0;
		}

		public byte[] ToArray()
		{
			var array = new byte[Count];

			for(int i = 0; i < bufs.Count; i++)
				Array.Copy(bufs[i], 0, array, i * bufSize, bufSize);

			if(buf != null)
				Array.Copy(buf, 0, array, bufs.Count * bufSize, bufPos);

			return array;
		}

	}
}
