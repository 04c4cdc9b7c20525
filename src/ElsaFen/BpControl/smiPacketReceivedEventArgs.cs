/*
 * Event data for a received packet: the caller's own array (not a copy) plus a count of valid
 * bytes, both reset to null and zero by NullBuffer.
 */
using System;

namespace ElsaFen.BpControl
{
	public class smiPacketReceivedEventArgs : System.EventArgs
	{
		private byte[] FBuffer;
		private int FCount;
		
		public void NullBuffer()
		{
			FBuffer = null;
			FCount = 0;
		}

		public void SetBuffer(int aCount, ref byte[] aBuffer)
		{
			FBuffer = aBuffer;
			FCount = aCount;
		}

		public byte[] Buffer
		{
			get
			{
				return FBuffer;
			}
		}

		public int Count
		{
			get
			{
				return FCount;
			}
		}
	}
}
