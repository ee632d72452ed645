// Replaces the networking library Lidgren.Network (stand-in over UDP on this machine): the message buffer.
using System;
using System.Buffers.Binary;
using System.Text;

namespace Lidgren.Network
{
	/// <summary>
	/// One byte buffer that is written in order and read back in the same order. Layout (the same on both ends):
	/// each value starts on a byte; numbers are little-endian; bool is one byte (0 or 1); a variable-length
	/// integer is 7 bits a byte, low bits first, the high bit set while more bytes follow, signed ones zigzag
	/// encoded; a string is its UTF-8 byte count as a variable-length unsigned integer, then the bytes;
	/// Write(byte[]) writes the bytes alone. Position and LengthBits count bits, as in the library.
	/// </summary>
	public class NetBuffer
	{
		protected byte[] m_data;
		protected int m_lengthBytes;
		protected int m_readPosition;

		protected NetBuffer(int capacity)
		{
			m_data = new byte[Math.Max(capacity, 16)];
		}

		protected NetBuffer(byte[] data, int length)
		{
			m_data = data;
			m_lengthBytes = length;
		}

		/// <summary>The buffer; its first LengthBytes bytes are the message.</summary>
		public byte[] Data
		{
			get { return m_data; }
		}

		public int LengthBytes
		{
			get { return m_lengthBytes; }
		}

		public int LengthBits
		{
			get { return m_lengthBytes * 8; }
		}

		/// <summary>Read position, in bits.</summary>
		public long Position
		{
			get { return (long)m_readPosition * 8; }
			set { m_readPosition = (int)(value / 8); }
		}

		// ---- writing ----

		private int Reserve(int count)
		{
			int at = m_lengthBytes;
			int needed = at + count;
			if (needed > m_data.Length) {
				Array.Resize(ref m_data, Math.Max(needed, m_data.Length * 2));
			}
			m_lengthBytes = needed;
			return at;
		}

		public void Write(byte source)
		{
			int at = Reserve(1);
			m_data[at] = source;
		}

		public void Write(sbyte source)
		{
			int at = Reserve(1);
			m_data[at] = (byte)source;
		}

		public void Write(bool value)
		{
			int at = Reserve(1);
			m_data[at] = (byte)(value ? 1 : 0);
		}

		public void Write(short source)
		{
			int at = Reserve(2);
			BinaryPrimitives.WriteInt16LittleEndian(m_data.AsSpan(at), source);
		}

		public void Write(ushort source)
		{
			int at = Reserve(2);
			BinaryPrimitives.WriteUInt16LittleEndian(m_data.AsSpan(at), source);
		}

		public void Write(int source)
		{
			int at = Reserve(4);
			BinaryPrimitives.WriteInt32LittleEndian(m_data.AsSpan(at), source);
		}

		public void Write(uint source)
		{
			int at = Reserve(4);
			BinaryPrimitives.WriteUInt32LittleEndian(m_data.AsSpan(at), source);
		}

		public void Write(long source)
		{
			int at = Reserve(8);
			BinaryPrimitives.WriteInt64LittleEndian(m_data.AsSpan(at), source);
		}

		public void Write(ulong source)
		{
			int at = Reserve(8);
			BinaryPrimitives.WriteUInt64LittleEndian(m_data.AsSpan(at), source);
		}

		public void Write(float source)
		{
			int at = Reserve(4);
			BinaryPrimitives.WriteSingleLittleEndian(m_data.AsSpan(at), source);
		}

		public void Write(double source)
		{
			int at = Reserve(8);
			BinaryPrimitives.WriteDoubleLittleEndian(m_data.AsSpan(at), source);
		}

		public void Write(string source)
		{
			if (string.IsNullOrEmpty(source)) {
				WriteVariableUInt32(0);
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(source);
			WriteVariableUInt32((uint)bytes.Length);
			Write(bytes);
		}

		public void Write(byte[] source)
		{
			int at = Reserve(source.Length);
			Buffer.BlockCopy(source, 0, m_data, at, source.Length);
		}

		/// <summary>Writes 7 bits a byte; returns the number of bytes written.</summary>
		public int WriteVariableUInt32(uint value)
		{
			int written = 0;
			while (value >= 0x80) {
				Write((byte)(value | 0x80));
				value >>= 7;
				written++;
			}
			Write((byte)value);
			return written + 1;
		}

		/// <summary>Zigzag encodes the value, then writes it as WriteVariableUInt32 does.</summary>
		public int WriteVariableInt32(int value)
		{
			return WriteVariableUInt32((uint)((value << 1) ^ (value >> 31)));
		}

		// ---- reading ----

		private int Take(int count)
		{
			if (m_readPosition + count > m_lengthBytes) {
				throw new InvalidOperationException("Trying to read past the buffer size - likely caused by mismatching Write/Reads, different size or order.");
			}
			int at = m_readPosition;
			m_readPosition += count;
			return at;
		}

		public byte ReadByte()
		{
			return m_data[Take(1)];
		}

		public sbyte ReadSByte()
		{
			return (sbyte)m_data[Take(1)];
		}

		public bool ReadBoolean()
		{
			return m_data[Take(1)] != 0;
		}

		public short ReadInt16()
		{
			return BinaryPrimitives.ReadInt16LittleEndian(m_data.AsSpan(Take(2)));
		}

		public ushort ReadUInt16()
		{
			return BinaryPrimitives.ReadUInt16LittleEndian(m_data.AsSpan(Take(2)));
		}

		public int ReadInt32()
		{
			return BinaryPrimitives.ReadInt32LittleEndian(m_data.AsSpan(Take(4)));
		}

		public uint ReadUInt32()
		{
			return BinaryPrimitives.ReadUInt32LittleEndian(m_data.AsSpan(Take(4)));
		}

		public long ReadInt64()
		{
			return BinaryPrimitives.ReadInt64LittleEndian(m_data.AsSpan(Take(8)));
		}

		public ulong ReadUInt64()
		{
			return BinaryPrimitives.ReadUInt64LittleEndian(m_data.AsSpan(Take(8)));
		}

		public float ReadFloat()
		{
			return BinaryPrimitives.ReadSingleLittleEndian(m_data.AsSpan(Take(4)));
		}

		public double ReadDouble()
		{
			return BinaryPrimitives.ReadDoubleLittleEndian(m_data.AsSpan(Take(8)));
		}

		public string ReadString()
		{
			int length = (int)ReadVariableUInt32();
			if (length == 0) {
				return string.Empty;
			}
			return Encoding.UTF8.GetString(m_data, Take(length), length);
		}

		public byte[] ReadBytes(int numberOfBytes)
		{
			byte[] result = new byte[numberOfBytes];
			Buffer.BlockCopy(m_data, Take(numberOfBytes), result, 0, numberOfBytes);
			return result;
		}

		public uint ReadVariableUInt32()
		{
			uint result = 0;
			int shift = 0;
			while (true) {
				byte b = ReadByte();
				result |= (uint)(b & 0x7f) << shift;
				if ((b & 0x80) == 0) {
					return result;
				}
				shift += 7;
				if (shift > 28) {
					throw new InvalidOperationException("Variable-length integer longer than 5 bytes.");
				}
			}
		}

		public int ReadVariableInt32()
		{
			uint n = ReadVariableUInt32();
			return (int)(n >> 1) ^ -(int)(n & 1);
		}
	}
}
