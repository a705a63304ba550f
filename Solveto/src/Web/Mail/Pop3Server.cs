/*
 * Runs a POP3 listener on a background thread that serves one client at a time. Each pass binds a
 * socket, accepts a single connection and runs a Pop3ServerSession over it to completion. It then
 * closes the listener and loops to bind again. The factory must be set before Start, and Stop ends
 * the loop by closing the listener and aborting the thread.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
namespace Solveto.Web.Mail
{
    public class Pop3Server :
        IDisposable
    {
        public IMessageStoreFactory MessageStoreFactory;
        private Thread _thread;
        private Socket Listener;
        /// <summary>
        /// Read each time the listener is rebound, so a change applies from the next connection on.
        /// </summary>
        public int Port = 110;
        public Pop3Server()
        {
        }
        public Pop3Server(IMessageStoreFactory factory)
        {
            MessageStoreFactory = factory;
        }
        public void Dispose()
        {
            Stop();
        }
        private int ListenBackLog
        {
            get
            {
                return 5;
            }
        }
        private string TraceCategory
        {
            get
            {
                return "Pop3Server";
            }
        }
        /// <summary>
        /// True from Start until Stop; it does not check whether the thread is still alive after an
        /// exception ended it.
        /// </summary>
        public bool IsRunning { get { return this._thread != null; } }
        public void EnsureRunning()
        {
            if (!IsRunning)
            {
                Start();
            }
        }
        public void Start()
        {
            if (IsRunning)
            {
                throw new InvalidOperationException(
                    "PO3 server thread already running");
            }
            // A background thread, so it does not keep the process alive at exit.
            this._thread = new Thread(new ThreadStart(this.ListenLoop))
            {
                IsBackground = true
            };
            this._thread.Start();
        }
        public void Stop()
        {
            if (this._thread == null)
            {
                return;
            }
            // Closing the listener under the same lock that Listen's finally uses makes a blocked
            // Accept return with a socket error.
            lock (this)
            {
                if (Listener != null)
                {
                    Listener.Close();
                }
            }
            this._thread.Interrupt();
            this._thread.Abort();
            this._thread = null;
        }
        private void ListenLoop()
        {
            while (true)
            {
                try
                {
                    Listen();
                }
                catch (SocketException e)
                {
                    // Only an interrupted socket call is retried; any other socket error leaves
                    // the loop and ends the thread.
                    if (e.ErrorCode != (int)SocketError.Interrupted)
                    {
                        throw;
                    }
                }
            }
        }
        private void Listen()
        {
            // Checked on every pass, so a missing factory fails before anything is bound.
            if (this.MessageStoreFactory == null)
            {
                throw new ArgumentNullException("MessageStoreFactory");
            }
            IPHostEntry iphe = Dns.Resolve(Dns.GetHostName());
            // Binds only to the first address the host name resolves to, not to every interface.
            IPEndPoint localEndPoint = new IPEndPoint(iphe.AddressList[0], Port);
            Listener = new Socket(localEndPoint.Address.AddressFamily,
                SocketType.Stream, ProtocolType.Tcp);
            try
            {
                Listener.Bind(localEndPoint);
                Listener.Listen(ListenBackLog);
                Accept(Listener);
            }
            finally
            {
                // Closing after every session means the next pass of ListenLoop creates and binds
                // a fresh socket.
                lock (this)
                {
                    Listener.Close();
                    Listener = null;
                }
            }
        }
        private void Accept(Socket listener)
        {
            // Blocks until one client connects; only that client is served before the listener
            // closes.
            Socket handler = listener.Accept();
            try
            {
                using (Pop3ServerSession session =
                    new Pop3ServerSession(handler,
                        this.MessageStoreFactory))
                {
                    session.Run();
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                if (e.NativeErrorCode != (int)SocketError.Interrupted)
                {
                    throw;
                }
            }
            finally
            {
                // Closes the socket even when the session fails partway.
                handler.Close();
            }
        }
    }
}
