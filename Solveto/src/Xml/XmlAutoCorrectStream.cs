namespace Solveto.Xml
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Text;

	public class XmlAutoCorrectStream : Stream
	{
		static readonly byte[] AmpChars;

		private Stream _base;
        private Stack Overflowed = new Stack();

		public XmlAutoCorrectStream(Stream stm)
		{
			this._base = stm;
		}

		static XmlAutoCorrectStream()
		{
			AmpChars = Encoding.ASCII.GetBytes("amp;");
		}

		#region Properties
		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public override long Length
		{
			get { throw new NotSupportedException(); }
		}

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}
		#endregion

		#region Public methods
		public override int Read(byte[] buffer, int offset, int count)
		{
			// Check if buffer is already filled
			int read = this.ReadFromOverflowedBuffer(buffer, offset, count);

			// If read data is smaller than count then read from _base until count or its end,
			// so that a short read does not cut an entity at the start of the data
			for (int n; read < count && (n = this._base.Read(buffer, offset + read, count - read)) > 0; )
				read += n;

			if (read <= 0)
				return read;
			int end = offset + read;

			int p; // position
			p = Array.IndexOf(buffer, (byte)'&', offset, read);
			while (p >= 0 && p < end) { // an '&' pushed past end is read again with the overflow
				// &...;
				p++;
				int l = end - p; // buffer max length
				int semicolon = Array.IndexOf(buffer, (byte)';', p, l);
				int nextamp = Array.IndexOf(buffer, (byte)'&', p, l);
				if (semicolon < 0 && nextamp < 0 && l < 10 && p - 1 > offset) {
					// an entity may go on in the next read: give this tail again then
					byte[] tail = new byte[end - p + 1];
					Array.Copy(buffer, p - 1, tail, 0, tail.Length);
					Overflowed.Push(tail);
					return p - 1 - offset;
				}
				if (semicolon < 0 || nextamp >= 0 && nextamp < semicolon) {
					    Insert(buffer, p, l, AmpChars);
                        if (nextamp >= 0)
                            nextamp += AmpChars.Length;
				}
            
				p = nextamp;
			}
			return read;
		}

		#endregion

		#region Non-public method

		private void Insert(byte[] buffer, int ich, int cch, byte[] insert)
		{
			//       1234567890
			// buffer = "abc&xx;de"
			//                   ^
			//                   l
			//           ^
			//           p
			//insert = "amp;"
			//           7
			//           cch
			int ic = insert.Length;
			byte[] overflow = new byte[ic];
			if (cch < ic) {
				// fewer bytes left than inserted: the end of insert and the rest go to the overflow
				byte[] all = new byte[ic + cch];
				Array.Copy(insert, 0, all, 0, ic);
				Array.Copy(buffer, ich, all, ic, cch);
				Array.Copy(all, 0, buffer, ich, cch);
				Array.Copy(all, cch, overflow, 0, ic);
				Overflowed.Push(overflow);
				return;
			}
			Array.Copy(buffer, ich + cch - ic, overflow, 0, ic);
            Overflowed.Push(overflow);
			Array.Copy(buffer, ich, buffer, ich + ic, cch - ic);
			Array.Copy(insert, 0, buffer, ich, insert.Length);
		}

		private int ReadFromOverflowedBuffer(byte[] buffer, int index, int count)
		{
			int retSize = 0;

			while (count > 0 && Overflowed.Count > 0) {
				byte[] bufo = (byte[])Overflowed.Pop();
				// read from overflowed buffer
				int size = bufo.Length;
				if (size > count) {
					// only count bytes fit: keep the rest for the next read
					byte[] rest = new byte[size - count];
					Array.Copy(bufo, count, rest, 0, rest.Length);
					Overflowed.Push(rest);
					size = count;
				}
				Array.Copy(bufo, 0, buffer, index, size);
				index += size;
				retSize += size;
				count -= size;
			}
			return retSize;
		}

		public override void Flush()
		{
			// I can't even flush it!
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}
		#endregion
     }
}
