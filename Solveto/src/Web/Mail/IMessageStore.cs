/*
 * A factory logs a user in and returns a store of messages addressed by index; Update takes read
 * and delete marks as bit arrays.
 */
using System.Collections;
using System.IO;
using System.Security;

namespace Solveto.Web.Mail
{
	public interface IMessageStore
	{
		object SyncRoot { get; }

		int Count { get; }

		long GetLength(int imsg);

		string GetUidl(int imsg);

		void WriteMessageTo(int imsg, Stream stm);

		void Update(BitArray markReadMsgs, BitArray deleteMsgs);
	}

	public interface IMessageStoreFactory
	{
		IMessageStore Login(string username, string password);
	}
}
