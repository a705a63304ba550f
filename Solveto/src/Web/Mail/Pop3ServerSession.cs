/*
 * Serves one POP3 conversation over an accepted socket. Run sends the greeting, then hands each
 * CRLF-terminated line to OnCommand, which dispatches on the verb and writes a +OK or -ERR reply.
 * With no message store the session is in the authorization state. Once PASS obtains a store from
 * the factory it is in the transaction state, and the store stays locked through its SyncRoot
 * until released. RETR and DELE only set bits in per-message arrays, and these reach the store's
 * Update only on QUIT, so a connection dropped without QUIT changes nothing.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
namespace Solveto.Web.Mail
{
    public class Pop3ServerSession :
        IDisposable
    {
        private const string ErrorPrefix = "-ERR ";
        /// <summary>
        /// Both prefixes end in a space, so a bare WriteLine(OkPrefix) sends "+OK " with a trailing
        /// blank.
        /// </summary>
        private const string OkPrefix = "+OK ";
        private NetworkStream Stream;
        private StreamReader Reader;
        private StreamWriter Writer;
        private IMessageStoreFactory MessageStoreFactory;
        /// <summary>
        /// Count and total size are taken once when the store is set and are not changed by DELE.
        /// </summary>
        private int MessageCount;
        private long MessageBytes;
        /// <summary>
        /// One bit per message, indexed from zero while clients number from 1; OnReset recreates
        /// both arrays.
        /// </summary>
        private BitArray MarkReadMsgs;
        private BitArray DeleteMsgs;
        private string UserName;
        private IMessageStore _messageStore = null;
        public Pop3ServerSession(Socket socket,
            IMessageStoreFactory factory)
        {
            if (socket == null)
            {
                throw new ArgumentNullException("Socket");
            }
            Handler = socket;
            if (factory == null)
            {
                throw new ArgumentException("MessageStoreFactory");
            }
            this.MessageStoreFactory = factory;
        }
        public void Dispose()
        {
            // Releases the store and its lock first, then closes the streams and, through the
            // owning NetworkStream, the socket.
            this.MessageStore = null;
            Handler = null;
        }
        private Socket Handler
        {
            set
            {
                // Earlier reader and writer are closed first, so assigning null shuts the
                // connection down.
                if (Writer != null)
                {
                    Writer.Close();
                    Writer = null;
                }
                if (Reader != null)
                {
                    Reader.Close();
                    Reader = null;
                }
                if (value != null)
                {
                    // ownsSocket is true, so closing the reader or writer also closes the socket.
                    Stream = new NetworkStream(value, true);
                    Encoding encoding = Encoding.Default;
                    if (encoding is UTF8Encoding)
                        encoding = new UTF8Encoding(false); // Mono's Default follows LANG: no BOM before the greeting
                    // Byte-order marks are not sniffed from client input. The writer buffers up to
                    // 1024 characters, so output reaches the socket only on Flush.
                    Reader = new StreamReader(Stream, encoding, false, 1024);
                    Writer = new StreamWriter(Stream, encoding, 1024);
                    Writer.NewLine = "\r\n"; // POP3 lines end in CRLF, as Environment.NewLine does on Windows
                }
            }
        }
        private IMessageStore MessageStore
        {
            get { return this._messageStore; }
            set
            {
                // Reassigning the current store would otherwise exit and re-enter its lock and
                // dispose it.
                if (value == this.MessageStore)
                {
                    return;
                }
                IMessageStore ms = this._messageStore;
				if (ms != null)
                {
                    // Balances the Monitor.Enter below; Monitor requires the exit on the thread
                    // that entered.
                    Monitor.Exit(ms.SyncRoot);
                    IDisposable d = ms as IDisposable;
                    if (d != null)
                    {
                        d.Dispose();
                    }
                }
                this._messageStore = value;
                if (value == null)
                {
                    return;
                }
                // Held for the whole session, so another session whose store shares this SyncRoot
                // blocks here until it is released.
                Monitor.Enter(this.MessageStore.SyncRoot);
                this.MessageCount = this.MessageStore.Count;
                this.MessageBytes = 0;
                // Sums every message's size; for example, sizes 100, 250 and 50 give 400.
                for (int imsg = 0; imsg < this.MessageCount; imsg++)
                {
                    this.MessageBytes +=
                        this.MessageStore.GetLength(imsg);
                }
                // Must follow the count, since it sizes both flag arrays from MessageCount.
                OnReset();
            }
        }
        private void EnsureAuthorizationState()
        {
            if (this.MessageStore != null)
            {
                throw new ApplicationException("Command is not" +
                    " valid in this state.");
            }
        }
        private void EnsureTransactionState()
        {
            if (this.MessageStore == null)
            {
                throw new ApplicationException("Command is not" +
                    " valid in this state.");
            }
        }
        /// <summary>
        /// Takes a zero-based index. With 3 messages, client number 4 arrives as 3 and is rejected,
        /// and so is index 0 once DELE 1 has run.
        /// </summary>
        private void EnsureValidMessageIndex(int msg)
        {
            EnsureTransactionState();
            int msgCount = this.MessageCount;
            if (msg < 0 || msg >= msgCount)
            {
                throw new ApplicationException(
                    string.Format("no such message," +
                        " only {0} messages in maildrop", msgCount));
            }
            if (this.DeleteMsgs[msg])
            {
                throw new ApplicationException(
                    string.Format("message {0} already deleted", msg + 1));
            }
        }
        public void Run()
        {
            try
            {
                WriteCommandResponse("POP3 server ready");
                Writer.Flush();
                string cmd;
				do
                {
                    // ReadLine returns null when the client closes the connection, which ends the
                    // loop as QUIT does.
                    cmd = Reader.ReadLine();
                }
                while (cmd != null && !OnCommand(cmd));
            }
            finally
            {
                // Releases the store and its lock without Update, so marks from a session ended
                // without QUIT are dropped.
                this.MessageStore = null;
            }
        }
        private bool OnCommand(string cmd)
        {
            bool shouldStop = false;
            string[] args;
            try
            {
                // Splits on single spaces. "RETR  2" with two spaces gives RETR, an empty string
                // and 2; int.Parse of the empty string throws, which becomes an -ERR reply.
                args = cmd.Trim().Split(' ');
                string verb = args[0].ToUpper();
                switch (verb)
                {
                    case "USER":
                        EnsureAuthorizationState();
                        // A missing argument throws IndexOutOfRangeException, reported as -ERR; a
                        // second USER before PASS replaces the first name.
                        UserName = args[1];
                        WriteLine(OkPrefix);
                        break;
                    case "PASS":
                        OnLogin(args[1]);
                        break;
                    case "STAT":
                        OnStatus();
                        break;
                    case "LIST":
                        OnList(args);
                        break;
                    case "RETR":
                        OnRetrieve(args);
                        break;
                    case "DELE":
                        OnDelete(args);
                        break;
                    case "NOOP":
                        WriteLine(OkPrefix);
                        break;
                    case "RSET":
                        // Accepted in either state; before login MessageCount is 0, so the arrays
                        // are simply emptied.
                        OnReset();
                        WriteLine(OkPrefix);
                        break;
                    case "UIDL":
                        OnUidl(args);
                        break;
                    case "QUIT":
                        shouldStop = true;
                        // QUIT before login just signs off; after login it first applies the read
                        // and delete marks to the store.
                        if (this.MessageStore != null)
                        {
                            OnUpdate();
                        }
                        WriteCommandResponse("POP3 server signing off");
                        break;
                    default:
                        WriteLine("-ERR no such command");
                        break;
                }
            }
            catch (Exception e)
            {
                // Every failure in a command, from bad arguments to store errors, becomes a
                // one-line -ERR reply and the session goes on.
                Write(ErrorPrefix);
                string msg = e.Message;
                int i = msg.IndexOf('\r');
                int lf = msg.IndexOf('\n');
                // Cuts at the earlier of the first CR or LF. For "bad\nvalue\r", LF is at 3 and CR
                // at 9, so "-ERR bad" is sent.
                if (lf >= 0 && (i < 0 || lf < i))
                {
                    i = lf;
                }
                if (i >= 0)
                {
                    msg = msg.Substring(0, i);
                }
                WriteLine(msg);
            }
            // Flushed before the next line is read, since the writer buffers.
            Writer.Flush();
            return shouldStop;
        }
        private void OnLogin(string password)
        {
            EnsureAuthorizationState();
            if (UserName == null || UserName.Length == 0)
            {
                throw new ApplicationException("No USER command yet.");
            }
            // The setter locks the store and computes the counts; if the factory throws, the store
            // stays null and the session stays in authorization.
            this.MessageStore = MessageStoreFactory.Login(
                UserName, password);
            if (this.MessageStore == null)
            {
                throw new ApplicationException("No MessageStore");
            }
            WriteCommandResponse("User successfully logged on.");
        }
        private void OnStatus()
        {
            EnsureTransactionState();
            // RFC 1939: messages marked as deleted are not counted.
            int msgCount = 0;
            long msgBytes = 0;
            // Three messages of 100, 250 and 50 bytes with message 2 deleted reply "+OK 2 150".
            for (int imsg = 0; imsg < this.MessageCount; imsg++)
            {
                if (!this.DeleteMsgs[imsg])
                {
                    msgCount++;
                    msgBytes += this.MessageStore.GetLength(imsg);
                }
            }
            WriteCommandResponse("{0} {1}",
                msgCount, msgBytes);
        }
        private void OnList(string[] args)
        {
            EnsureTransactionState();
            int msgCount = this.MessageCount;
            if (args.Length <= 1)
            {
                // The header total is the size summed at login, deleted messages included, while
                // the lines below skip deleted ones.
                WriteCommandResponse("{0} messages ({1} octets)",
                    msgCount, MessageBytes);
                for (int imsg = 0; imsg < msgCount; imsg++)
                {
                    if (!this.DeleteMsgs[imsg])
                    {
                        WriteLine("{0} {1}",
                            imsg + 1,
                            this.MessageStore.GetLength(imsg));
                    }
                }
                WriteLine(".");
            }
            else
            {
                for (int iarg = 1; iarg < args.Length; iarg++)
                {
                    // Each listed number gets its own +OK line; a bad number throws after earlier
                    // lines were already written.
                    int imsg = int.Parse(args[iarg]) - 1;
                    EnsureValidMessageIndex(imsg);
                    WriteCommandResponse("{0} {1}",
                        imsg + 1, this.MessageStore.GetLength(imsg));
                }
            }
        }
        private void OnRetrieve(string[] args)
        {
            EnsureTransactionState();
            if (args.Length <= 1)
            {
                throw new ApplicationException(
                    "message number required");
            }
            for (int iarg = 1; iarg < args.Length; iarg++)
            {
                int imsg = int.Parse(args[iarg]) - 1;
                EnsureValidMessageIndex(imsg);
                // The read mark reaches the store only through Update on QUIT.
                this.MarkReadMsgs[imsg] = true;
                WriteCommandResponse("{0} octets",
                    this.MessageStore.GetLength(imsg));
                // The +OK line is buffered while the body goes straight to the NetworkStream, so
                // it must be flushed first or the body would overtake it.
                Writer.Flush();
                MemoryStream message = new MemoryStream();
                this.MessageStore.WriteMessageTo(imsg, message);
                MemoryStream stuffed = new MemoryStream();
                byte[] bytes = message.ToArray();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // RFC 1939: a line that starts with '.' is sent with one more '.'
                    if (bytes[i] == '.' && (i == 0 || bytes[i - 1] == '\n'))
                        stuffed.WriteByte((byte)'.');
                    stuffed.WriteByte(bytes[i]);
                }
                stuffed.WriteTo(Stream);
                // The leading CRLF ends the body's last line and the lone dot line closes the
                // reply; OnCommand flushes it.
                WriteLine("\r\n.");
            }
        }
        private void OnDelete(string[] args)
        {
            EnsureTransactionState();
            if (args.Length <= 1)
            {
                throw new ApplicationException(
                    "message number required");
            }
            for (int iarg = 1; iarg < args.Length; iarg++)
            {
                int imsg = int.Parse(args[iarg]) - 1;
                EnsureValidMessageIndex(imsg);
                // Deletion is only a mark: the index stays valid in the store, which is told on
                // QUIT.
                this.DeleteMsgs[imsg] = true;
                WriteCommandResponse("message {0} deleted", imsg + 1);
            }
        }
        private void OnReset()
        {
            // Fresh arrays clear every read and delete mark, sized to the current MessageCount.
            this.MarkReadMsgs = new BitArray(MessageCount);
            this.DeleteMsgs = new BitArray(MessageCount);
        }
        private void OnUidl(string[] args)
        {
            EnsureTransactionState();
            int msgCount = this.MessageCount;
            if (args.Length <= 1)
            {
                if (msgCount > 0)
                {
                    // Computing one id before the +OK lets a store without UIDL support fail with
                    // a single -ERR instead of mid-listing.
                    GetUidl(0); // Just to make sure that the GetUidl function works.
                }
                WriteLine(OkPrefix);
                for (int imsg = 0; imsg < msgCount; imsg++)
                {
                    if (!this.DeleteMsgs[imsg])
                    {
                        WriteLine("{0} {1}", imsg + 1, GetUidl(imsg));
                    }
                }
                WriteLine(".");
            }
            else
            {
                for (int iarg = 1; iarg < args.Length; iarg++)
                {
                    int imsg = int.Parse(args[iarg]) - 1;
                    EnsureValidMessageIndex(imsg);
                    string uidl = GetUidl(imsg);
                    WriteCommandResponse("{0} {1}", imsg + 1, uidl);
                }
            }
        }
        private string GetUidl(int imsg)
        {
            string ret = this.MessageStore.GetUidl(imsg);
            if (ret == null)
            {
                throw new NotSupportedException(
                    "UIDL not supported by this MessageStore");
            }
            // POP3 unique ids must be 1 to 70 characters; anything else is refused.
            if (ret.Length < 1 || ret.Length > 70)
            {
                throw new InvalidOperationException(
                    "UIDL is too long or zero: Length=" + ret.Length);
            }
            return ret;
        }
        private void OnUpdate()
        {
            EnsureTransactionState();
            // Passes both arrays to the store, which decides what marking read and deleting mean.
            this.MessageStore.Update(this.MarkReadMsgs, this.DeleteMsgs);
        }
        private void WriteCommandResponse(string format, params object[] args)
        {
            Write(OkPrefix);
            WriteLine(format, args);
        }
        private void WriteCommandResponse(string response)
        {
            Write(OkPrefix);
            WriteLine(response);
        }
        public void Write(string value)
        {
            Writer.Write(value);
        }
        public void WriteLine(string value)
        {
            Writer.WriteLine(value);
        }
        public void WriteLine(string format, params object[] args)
        {
            Writer.WriteLine(format, args);
        }
    }
}
