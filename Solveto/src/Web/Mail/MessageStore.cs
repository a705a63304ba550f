/*
 * Base for mailbox stores used by the POP3 session. Subclasses supply the count, serialization of
 * one message by zero-based index, and Update for read and delete flags. Size and unique id are
 * derived here by writing the message to memory.
 */
using System;
using System.Collections;
using System.IO;
namespace Solveto.Web.Mail
{
    using System.Security.Cryptography;
    public abstract class MessageStore : IMessageStore
    {
        /// <summary>
        /// Created on the first GetUidl call and reused afterwards.
        /// </summary>
        private MD5 hash;
		public virtual object SyncRoot { get { return this; } }
		/// <summary>
		/// Each call serializes the whole message just to measure its byte length.
		/// </summary>
		public virtual long GetLength(int imsg)
		{
			MemoryStream ms = new MemoryStream();
			try
			{
				WriteMessageTo(imsg, ms);
                return ms.Length;
			}
			finally
			{
				ms.Close();
			}
		}
        /// <summary>
        /// The id is the Base64 MD5 digest of the message bytes, 24 characters long, so messages
        /// with identical content get the same id.
        /// </summary>
        public virtual string GetUidl(int imsg)
        {
            MemoryStream ms = new MemoryStream();
            try
            {
                WriteMessageTo(imsg, ms);
                if (hash == null)
                {
                    hash = MD5.Create();
                }
                byte[] input = ms.ToArray();
                byte[] output = hash.ComputeHash(input);
                return Convert.ToBase64String(output);
            }
            finally
            {
                ms.Close();
            }
        }
        public abstract int Count { get; }
        public abstract void WriteMessageTo(int imsg, Stream stm);
        public abstract void Update(BitArray markReadMsgs,
            BitArray deleteMsgs);
    }
}
