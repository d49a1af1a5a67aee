/*
 * Maintains a TCP session with a host. It parses the address, connects on a background reconnect
 * thread and authenticates with a framed user/password message. It then runs either a monitor
 * thread, which reads frames and hands them to callbacks, or a command thread, which writes queued
 * frames. The status bits in m_status, the parameters and the command queue are shared under
 * m_safeAccess, and the bits tell the threads when to stop. On a lost connection or socket error a
 * worker calls start_reconnect; that thread tears down the worker and socket through start and
 * stop, then retries every second until an attempt returns 0.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Threading;
using System.Text;


namespace eve
{
    /// <summary>
    /// Every event is raised twice in order: first the protected virtual hook, then the matching
    /// delegate if one is set, both on the background thread that detected the event.
    /// </summary>
    public class syvelinEdenTcpClient
    {

        /// <summary>
        /// Raised from the monitor or command thread right after it sets the Ready flag, before it
        /// starts reading or writing.
        /// </summary>
        public delegate void OnReadyPtr(
            syvelinEdenTcpClient oClient
        );

        /// <summary>
        /// Reports connection progress and failures; msg is a fixed text, a socket error code
        /// appended to text, or an exception's ToString output.
        /// </summary>
        public delegate void OnConnectionPtr(
            syvelinEdenTcpClient oClient,
            EConnectionState state,
            String msg
        );

        public delegate void OnAuthenticationResponsePtr(
            syvelinEdenTcpClient oClient,
            EConnectionState state,
            String msg
        );

        /// <summary>
        /// The frame is passed by ref, so a handler sees the same instance the virtual
        /// OnMonitorFrame hook received; the monitor thread creates a new instance for each read.
        /// </summary>
        public delegate void OnMonitorFramePtr(
            syvelinEdenTcpClient oClient,
            ref syvelinEdenFrame oFrame
        );

        /// <summary>
        /// When set, replaces the local-address check in is_connected: returning true means the
        /// network changed and the connection is treated as lost.
        /// </summary>
        public delegate bool NetworkIsChangedPtr(
            syvelinEdenTcpClient oClient
        );

        /// <summary>
        /// OK and MaxClientsReached are matched against the status byte of the authentication
        /// reply, and any other byte there is reported as AuthenticationFailed; the remaining
        /// values are only raised locally.
        /// </summary>
        public enum EConnectionState
        {
            OK = 0,
            CanNotReachTheHost = 1,
            MaxClientsReached = 2,
            AuthenticationFailed = 3,
            Connecting = 4,
            SocketError = 5,
            InvalidData = 6,
            CloseFromHost = 7,
            ConnectionCanceled = 8,
            ConnectionTimeout = 9
        }

        /// <summary>
        /// Bit values combined in m_status; has_flags, add_flags and remove_flags read and change
        /// them under m_safeAccess.
        /// </summary>
        private enum EStatus
        {
            Init = 0,
            Authenticated = (1 << 0),
            Zombie = (1 << 1),
            Ready = (1 << 2),
            Command = (1 << 3),
            ExitThread = (1 << 4),
            ExitClient = (1 << 5)
        }

        /// <summary>
        /// Start builds a fresh instance and sets host, port, mode and credentials; ulMsTimeout
        /// keeps its 30000 ms default and becomes the socket send and receive timeout.
        /// </summary>
        private class Parameters
        {
            public String strHost = "localhost";
            public ushort usPort = 18000;
            public ulong ulMsTimeout = 30000;
            public bool bIsMonitor = true;
            public String strUserName = "localhost";
            public String strPassword = "localhost";
            public Int32 iMsConnectionTimeout = -1;
        };

        private OnReadyPtr m_onReadyCallBack;
        private OnConnectionPtr m_onConnectionCallBack;
        private OnAuthenticationResponsePtr m_onAuthenticationResponseCallBack;
        private OnMonitorFramePtr m_onMonitorFrameCallBack;
        private NetworkIsChangedPtr m_networkIsChangedCallBack;
        private Thread m_pThreadMonitor = null;
        private Thread m_pThreadCommand = null;
        private Thread m_pThreadReconnect = null;
        /// <summary>
        /// System.Threading.Mutex is reentrant for the thread that owns it, which lets IsReady call
        /// has_flags while already holding it.
        /// </summary>
        private Mutex m_safeAccess = new Mutex();
        /// <summary>
        /// Set by AddFrameToQueue and term_threads to wake the command thread early; reset by the
        /// command thread when it finds the queue empty.
        /// </summary>
        private ManualResetEvent m_eventCmd = new ManualResetEvent(false);
        /// <summary>
        /// Released by connect_async when the connect attempt ends, or by Stop to cancel a connect
        /// that is still waiting.
        /// </summary>
        private ManualResetEvent m_eventConnection = new ManualResetEvent(false);
        /// <summary>
        /// Filled by AddFrameToQueue and drained one frame per loop by thread_command, both under
        /// m_safeAccess.
        /// </summary>
        private Queue<syvelinIEdenFrame> m_queueCmd = new Queue<syvelinIEdenFrame>();

        public OnReadyPtr onReadyCallBack
        {
            set { m_onReadyCallBack = value; }
            get { return m_onReadyCallBack; }
        }

        public OnConnectionPtr onConnectionCallBack
        {
            set { m_onConnectionCallBack = value; }
            get { return m_onConnectionCallBack; }
        }

        public OnAuthenticationResponsePtr onAuthenticationResponseCallBack
        {
            set { m_onAuthenticationResponseCallBack = value; }
            get { return m_onAuthenticationResponseCallBack; }
        }

        public OnMonitorFramePtr onMonitorFrameCallBack
        {
            set { m_onMonitorFrameCallBack = value; }
            get { return m_onMonitorFrameCallBack; }
        }

        public NetworkIsChangedPtr networkIsChangedCallBack
        {
            set { m_networkIsChangedCallBack = value; }
            get { return m_networkIsChangedCallBack; }
        }

        /// <summary>
        /// Any exception from Stop is swallowed, since one escaping the finalizer thread would
        /// terminate the process.
        /// </summary>
        ~syvelinEdenTcpClient()
        {
            try
            {
                Stop();
            }
            catch (System.Exception)
            {
            }

        }

        /// <summary>
        /// Connecting happens on the reconnect thread, so the returned value is always 0 from
        /// start_reconnect; success or failure arrives through the connection and authentication
        /// events.
        /// </summary>
        public int Start(
            String strHost,
            ushort usPort,
            bool bMonitor,
            String strUserName,
            String strPassword
            )
        {
            String strHostIp = strHost;
            ushort port = usPort;

            // Spaces are removed before splitting, so "myhost : 19000" yields host "myhost" and
            // port 19000; a non-numeric or out-of-range port such as "myhost:70000" falls back to
            // usPort, and a string with more than one colon is kept whole.
            strHostIp = strHostIp.Replace(" ", String.Empty);
            String[] vsAddr = strHostIp.Split(new char[] { ':' });
            if (vsAddr.Length == 2)
            {
                strHostIp = vsAddr[0];
                if (!UInt16.TryParse(vsAddr[1], out port))
                    port = usPort;
            }

            // Only this exact lowercase string is replaced, by the first IPv4 address of this
            // machine's DNS entry, or by an empty string if there is none.
            if (strHostIp == "localhost")
            {
                strHostIp = LocalIPAddress();
            }

            // The parameters are swapped under the lock because connect_sockets copies them from
            // the reconnect thread.
            m_safeAccess.WaitOne();
            m_prm = new Parameters();
            m_prm.strHost = strHostIp;
            m_prm.usPort = port;
            m_prm.bIsMonitor = bMonitor;
            m_prm.strUserName = strUserName;
            m_prm.strPassword = strPassword;
            m_safeAccess.ReleaseMutex();

            // If a reconnect thread is already running, no new one starts; the running loop uses
            // these new parameters on its next attempt.
            return start_reconnect();

        }

        public int Stop()
        {

            // Setting the event first unblocks a connect_sockets call that waits without timeout
            // in wait_async_connection_result, so the reconnect thread can reach its ExitClient
            // check and the Join below returns.
            m_eventConnection.Set();

            Thread pThreadReconnect = m_pThreadReconnect;
            if (pThreadReconnect != null)
            {
                    // The reconnect loop checks ExitClient before and after each attempt; the flag
                    // is cleared after the join so a later Start can reconnect.
                    add_flags((int)EStatus.ExitClient);
                pThreadReconnect.Join();
                remove_flags((int)EStatus.ExitClient);
            }

            // Ends the worker thread and closes the socket once no reconnect attempt can start a
            // new one.
            return stop();
        }


        /// <summary>
        /// Both address getters return an empty string while no socket exists, for example before
        /// the first connect.
        /// </summary>
        public String GetLocalAddress()
        {
            if (m_pSocket == null)
                return String.Empty;

            IPEndPoint e = (IPEndPoint)(m_pSocket.Client.LocalEndPoint);
            return e.Address.ToString();
        }

        public String GetRemoteAddress()
        {
            if (m_pSocket == null)
                return String.Empty;

            IPEndPoint e = (IPEndPoint)(m_pSocket.Client.RemoteEndPoint);
            return e.Address.ToString();
        }

        public bool IsReady()
        {
            m_safeAccess.WaitOne();
            // Ready is set when a worker thread starts and cleared by stop, so this is true only
            // while a worker runs and is_connected passes.
            bool ret = is_connected() && has_flags((int)EStatus.Ready);
            m_safeAccess.ReleaseMutex();

            return ret;
        }

        public String GetUserName()
        {
            m_safeAccess.WaitOne();
            String name = m_prm.strUserName;
            m_safeAccess.ReleaseMutex();

            return name;
        }

        /// <summary>
        /// Holds the value the host sent in the last successful authentication reply, and 0 before
        /// any such reply.
        /// </summary>
        public uint GetUniqueID()
        {
            m_safeAccess.WaitOne();
            uint id = m_uid;
            m_safeAccess.ReleaseMutex();

            return id;
        }

        public void AddFrameToQueue(syvelinIEdenFrame iFrame)
        {
            m_safeAccess.WaitOne();
            m_queueCmd.Enqueue(iFrame);
            m_safeAccess.ReleaseMutex();
            // The event is set after the lock is released so the command thread wakes without
            // waiting out its 1000 ms timeout; frames are only written when the session is in
            // command mode.
            m_eventCmd.Set();
        }

        /// <summary>
        /// Overridable hooks run before the matching delegate; the base versions do nothing.
        /// </summary>
        protected virtual void OnReady()
        {
        }

        protected virtual void OnConnection(
            EConnectionState state,
            String msg
        )
        {
        }

        protected virtual void OnAuthenticationResponse(
            EConnectionState state,
            String msg
        )
        {
        }

        protected virtual void OnMonitorFrame(
            ref syvelinEdenFrame oFrame
        )
        {
        }



        /// <summary>
        /// Called by the reconnect loop for each attempt; the preceding stop joins any running
        /// worker and closes the old socket, so at most one session exists at a time.
        /// </summary>
        private int start()
        {
            stop();

            int error = connect_sockets();
            return error;
        }

        private int stop()
        {
            term_threads();
            term_sockets();

            // Clears every status bit except ExitClient so a pending exit request for the
            // reconnect loop survives; for example Ready|ExitClient (4 | 32 = 36) becomes 32.
            remove_flags(~(int)EStatus.ExitClient);

            return 0;
        }

        /// <summary>
        /// Returns 0 on success and also when a host reply ended the session, 1 if the host is
        /// unreachable, 2 if canceled, 3 if the request could not be sent, or a negative read_frame
        /// code; the reconnect loop retries on anything but 0.
        /// </summary>
        private int connect_sockets()
        {
            int iSocketError = 0;

            // Copying under the lock keeps this attempt from seeing a half-replaced set of
            // parameters while Start runs.
            m_safeAccess.WaitOne();
            String strHostIp = m_prm.strHost;
            ushort port = m_prm.usPort;
            ulong msTimeout = m_prm.ulMsTimeout;
            bool bMonitor = m_prm.bIsMonitor;
            String strUserName = m_prm.strUserName;
            String strPassword = m_prm.strPassword;
            m_safeAccess.ReleaseMutex();

            term_sockets();

            try
            {
                m_pSocket = new System.Net.Sockets.TcpClient();
                m_eventConnection.Reset();
                IAsyncResult oConnect = m_pSocket.BeginConnect(strHostIp, (int)port, connect_async, this);
                // Blocks until connect_async or Stop sets m_eventConnection.
                wait_async_connection_result();
                // A finished attempt that did not connect becomes a SocketException reported as
                // unreachable; an unfinished one means Stop released the wait, and it is reported
                // as canceled.
                if (!m_pSocket.Connected && oConnect.IsCompleted)
                    throw new System.Net.Sockets.SocketException((int)SocketError.HostUnreachable);
                if (!m_pSocket.Connected)
                    throw new syvelinException(syvelinEError.Failed, "Connection Canceled");
                // These socket timeouts are read back as the stream's ReadTimeout and
                // WriteTimeout, which bound the polls in send_data, send_frame and read_frame.
                m_pSocket.SendTimeout = (int)msTimeout;
                m_pSocket.ReceiveTimeout = (int)msTimeout;

            }
            catch (System.Net.Sockets.SocketException)
            {
                OnConnection(EConnectionState.CanNotReachTheHost, "Can not reach the host");
                if (m_onConnectionCallBack != null)
                    m_onConnectionCallBack(this, EConnectionState.CanNotReachTheHost, "Can not reach the host");
                return 1;
            }
            catch (syvelinException ex)
            {
                OnConnection(EConnectionState.ConnectionCanceled, ex.Message);
                if (m_onConnectionCallBack != null)
                    m_onConnectionCallBack(this, EConnectionState.ConnectionCanceled, ex.Message);
                return 2;
            }

            // The parameter ID selects the session kind, and the host's reply must echo it.
            uint uParameterID = (bMonitor)
                ? (uint)syvelinEEdenSystemParameters.Monitor
                : (uint)syvelinEEdenSystemParameters.Command;

            syvelinEdenFrame frame = new syvelinEdenFrame();
            frame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Read);
            frame.SetParameterID(uParameterID);

            UTF8Encoding utf8 = new UTF8Encoding();
            // The credentials are sent as UTF-8 text "user|password" with every byte XORed with
            // 0x37 before being set as frame data.
            byte[] pAuthentication = utf8.GetBytes(strUserName + "|" + strPassword);
            for (int i = 0; i < pAuthentication.Length; i++)
                pAuthentication[i] = (byte)(pAuthentication[i] ^ 0x37);
            
            frame.SetAsData(pAuthentication);

            send_data(frame.GetBufferPtr(), out iSocketError);

            if (iSocketError != 0)
                return 3;


            syvelinEdenFrame in_frame = new syvelinEdenFrame();

            read_frame(ref in_frame, out iSocketError);


            // Only a reply echoing the request's parameter ID and carrying binary data is
            // interpreted; otherwise no event fires, no worker starts, and the read error code,
            // possibly 0, is returned.
            if ((in_frame.GetParameterID() == frame.GetParameterID())
             && (in_frame.GetTypeValue() == (uint)syvelinEValue.BinaryData))
            {
                // The first data byte is the status; on OK the next four bytes form the unique ID,
                // decoded by BitConverter in this machine's byte order.
                switch (in_frame.GetBufferPtr()[in_frame.GetDataPtrIndex()])
                {
                    case (byte)EConnectionState.OK:
                        m_uid = BitConverter.ToUInt32(
                            in_frame.GetBufferPtr(),
                            (int)(in_frame.GetDataPtrIndex() + 1)
                        );
                        OnAuthenticationResponse(EConnectionState.OK, "Authentication success");
                        if (m_onAuthenticationResponseCallBack != null)
                            m_onAuthenticationResponseCallBack(this, EConnectionState.OK, "Authentication success");

                        // The worker kind follows the parameter ID in the reply, which here equals
                        // the one requested.
                        if (in_frame.GetParameterID() ==
                            (uint)syvelinEEdenSystemParameters.Monitor)
                        {
                            start_monitor();
                        }
                        else
                        {
                            start_command();
                        }


                        break;
                    case (byte)EConnectionState.MaxClientsReached:
                        OnAuthenticationResponse(EConnectionState.MaxClientsReached, "Max Clients reached");
                        if (m_onAuthenticationResponseCallBack != null)
                            m_onAuthenticationResponseCallBack(this, EConnectionState.MaxClientsReached, "Max Clients reached");
                        // After a rejection the session is torn down, yet the read result 0 is
                        // still returned, so the reconnect loop does not retry.
                        stop();
                        break;
                    default:
                        OnAuthenticationResponse(EConnectionState.AuthenticationFailed, "Authentication Failed");
                        if (m_onAuthenticationResponseCallBack != null)
                            m_onAuthenticationResponseCallBack(this, EConnectionState.AuthenticationFailed, "Authentication Failed");
                        stop();
                        break;
                }


            }


            return iSocketError;
        }


        /// <summary>
        /// Writes the whole array for the authentication request. Codes: 0 written, -1 not writable
        /// in time or I/O error, -2 argument out of range, -3 no socket.
        /// </summary>
        private void send_data(byte[] pData, out int o_error)
        {
            try
            {
                o_error = 0;

                NetworkStream stream = m_pSocket.GetStream();
                if (!is_ready_to_send(stream.WriteTimeout))
                {
                    o_error = -1;
                    return;
                }

                stream.Write(pData, 0, pData.Length);
                stream.Flush();
            }
            catch (System.IO.IOException)
            {
                o_error = -1;
            }
            catch (System.ArgumentOutOfRangeException)
            {
                o_error = -2;
            }
            catch (System.NullReferenceException)
            {
                o_error = -3;
            }

        }


        /// <summary>
        /// In monitor mode returns 0 without writing. Codes: -1 not writable within the timeout, -2
        /// connection lost or I/O or argument error, -3 no socket; thread_command ignores -1 and
        /// reconnects on the others.
        /// </summary>
        private void send_frame(
          syvelinIEdenFrame pFrame,
          out int o_error
        )
        {
            o_error = 0;

            if (m_prm.bIsMonitor)
                return;

            try
            {
                o_error = 0;
                NetworkStream stream = m_pSocket.GetStream();

                if (!is_connected())
                {
                    o_error = -2;
                    return;
                }

                if (!is_ready_to_send(stream.WriteTimeout))
                {
                    o_error = -1;
                    return;
                }

                // Writes GetBufferSize bytes, which may be fewer than the array length.
                stream.Write(pFrame.GetBufferPtr(), 0, (int)pFrame.GetBufferSize());
                stream.Flush();
            }
            catch (System.IO.IOException)
            {
                o_error = -2;
            }
            catch (System.ArgumentOutOfRangeException)
            {
                o_error = -2;
            }
            catch (System.NullReferenceException)
            {
                o_error = -3;
            }

        }


        /// <summary>
        /// Codes: 0 full frame read, -1 poll timeout or I/O error, -2 connection lost or peer
        /// closed, -3 no socket, -4 header rejected by SetFromHeader.
        /// </summary>
        private void read_frame(
          ref syvelinEdenFrame io_pFrame,
          out int o_error
        )
        {

            int ret = 0;
            int index = 0;
            int left = (int)syvelinEdenFrame.SYVELIN_EDEN_FRAM_HEADER_SIZE;
            byte[] phead = new byte[left];

            io_pFrame.Reset();

            o_error = 0;


            try
            {

                NetworkStream stream = m_pSocket.GetStream();

                // Read may return fewer bytes than asked, so the loop advances index and shrinks
                // left until the fixed-size header is complete; a 0-byte read means the peer
                // closed.
                do
                {
                    if (!is_connected())
                    {
                        o_error = -2;
                        return;
                    }

                    if (
                    !is_ready_to_receive(stream.ReadTimeout))
                    {
                        o_error = -1;
                        return;
                    }

                    ret = stream.Read(phead, index, left);
                    if (ret == 0) { o_error = -2; return; }
                    index += ret;
                    left -= ret;
                } while (left != 0);


                // On -4 nothing more is read, so thread_monitor's next read starts right after the
                // rejected header.
                if (io_pFrame.SetFromHeader(phead) != 0)
                {
                    o_error = -4;
                    return;
                }

                index = 0;
                ret = 0;

                // The payload is read straight into the frame buffer at its data index; small
                // frames and frames with no data need no further read.
                if (!io_pFrame.IsSmallFrame() && io_pFrame.GetDataSize() > 0)
                {
                    left = (int)io_pFrame.GetDataSize();
                    do
                    {
                        if (!is_connected())
                        {
                            o_error = -2;
                            return;
                        }
                        if (
                        !is_ready_to_receive(stream.ReadTimeout))
                        {
                            o_error = -1;
                            return;
                        }

                        ret = stream.Read(io_pFrame.GetBufferPtr(),
                            (int)io_pFrame.GetDataPtrIndex() + index, left);
                        if (ret == 0) { o_error = -2; return; }
                        index += ret;
                        left -= ret;
                    } while (left != 0);
                }

            }
            catch (System.IO.IOException)
            {
                o_error = -1;
            }
            catch (System.ArgumentOutOfRangeException)
            {
                o_error = -2;
            }
            catch (System.NullReferenceException)
            {
                o_error = -3;
            }
        }

        private int term_sockets()
        {
            if (m_pSocket != null)
            {
                // Closing also ends any pending read, write or poll on the old socket.
                m_pSocket.Close();
                m_pSocket = null;
            }

            return 0;
        }


        /// <summary>
        /// Each worker is asked to exit through ExitThread and joined; the flag is cleared
        /// afterwards so the next worker does not quit at once.
        /// </summary>
        private int term_threads()
        {
            if (m_pThreadMonitor != null)
            {
                add_flags((int)EStatus.ExitThread);
                m_pThreadMonitor.Join();
                m_pThreadMonitor = null;
                remove_flags((int)EStatus.ExitThread);
            }

            if (m_pThreadCommand != null)
            {
                add_flags((int)EStatus.ExitThread);
                // The command thread may be waiting up to 1000 ms on m_eventCmd; setting it
                // shortens the join.
                m_eventCmd.Set();
                m_pThreadCommand.Join();
                m_pThreadCommand = null;
                remove_flags((int)EStatus.ExitThread);

                // Frames still queued for the ended session are discarded.
                clear_queue_command();
            }

            return 0;
        }

        private int start_monitor()
        {
            // Ends any existing worker first so at most one worker thread runs.
            term_threads();
            m_pThreadMonitor = new Thread(thread_monitor);
            m_pThreadMonitor.Start();

            return 0;
        }

        private int start_command()
        {
            // Ends any existing worker first so at most one worker thread runs.
            term_threads();
            m_pThreadCommand = new Thread(thread_command);
            m_pThreadCommand.Start();

            return 0;
        }

        private int start_reconnect()
        {
            // Workers call this on every error, but a thread is created only when none is running,
            // so repeated calls during an attempt do nothing.
            if (m_pThreadReconnect == null)
            {
                m_pThreadReconnect = new Thread(thread_reconnect);
                m_pThreadReconnect.Start();
            }

            return 0;
        }

        private void thread_reconnect()
        {

            do
            {
                if (has_flags((int)EStatus.ExitClient))
                    break;

                // Connecting is reported before every attempt, not just the first.
                OnConnection(EConnectionState.Connecting, "Try to connecting");
                if (m_onConnectionCallBack != null)
                    m_onConnectionCallBack(this, EConnectionState.Connecting, "Try to connecting");

                // start returns 0 both for an authenticated session and for a host reply that
                // ended it.
                if (start() == 0)
                    break;

                // ExitClient is checked again because the attempt may have blocked until Stop
                // released it; otherwise joining its own thread for 1000 ms acts as a one-second
                // pause before retrying.
                if (has_flags((int)EStatus.ExitClient))
                    break;

            } while (!m_pThreadReconnect.Join(1000));

            // Clearing the field lets start_reconnect create a new thread later, and clearing
            // ExitClient keeps a later Start from being cancelled.
            m_pThreadReconnect = null;
            remove_flags((int)EStatus.ExitClient);
        }

        /// <summary>
        /// The loop ends only when ExitThread is set, which happens when stop, reached through the
        /// reconnect thread's next start, joins this thread.
        /// </summary>
        private void thread_monitor()
        {
            add_flags((int)EStatus.Ready);
            OnReady();
            if (m_onReadyCallBack != null)
                m_onReadyCallBack(this);

            do
            {
                if (has_flags((int)EStatus.ExitThread))
                    break;

                try
                {
                    // Reports the loss and asks for a reconnect but keeps looping; the reconnect
                    // thread's start ends this thread.
                    if (!is_connected())
                    {
                        OnConnection(EConnectionState.CloseFromHost, "Closed from the host.");
                        if (m_onConnectionCallBack != null)
                            m_onConnectionCallBack(this, EConnectionState.CloseFromHost, "Closed from the host.");
                        start_reconnect();
                    }


                    // Polls up to one second at a time; Poll also returns true when the peer
                    // closed, and read_frame then sees a 0-byte read and returns -2.
                    while (is_ready_to_receive(1000))
                    {
                        if (has_flags((int)EStatus.ExitThread))
                            break;


                        int iReadError = 0;
                        syvelinEdenFrame inFrame = new syvelinEdenFrame();
                        read_frame(ref inFrame, out iReadError);

                        switch (iReadError)
                        {
                            case 0:
                                OnMonitorFrame(ref inFrame);
                                if (m_onMonitorFrameCallBack != null)
                                    m_onMonitorFrameCallBack(this, ref inFrame);
                                break;
                            // A poll timeout inside read_frame is not an error; the loop polls
                            // again.
                            case -1:
                                break;
                            case -2:
                                OnConnection(EConnectionState.CloseFromHost, "Closed from the host.");
                                if (m_onConnectionCallBack != null)
                                    m_onConnectionCallBack(this, EConnectionState.CloseFromHost, "Closed from the host.");
                                start_reconnect();
                                break;
                            // A rejected header is reported but the connection is kept.
                            case -4:
                                OnConnection(EConnectionState.InvalidData, "Invalid data, continue...");
                                if (m_onConnectionCallBack != null)
                                    m_onConnectionCallBack(this, EConnectionState.InvalidData, "Invalid data, continue...");
                                break;
                            default:
                                OnConnection(EConnectionState.SocketError, "Socket error:" + iReadError);
                                if (m_onConnectionCallBack != null)
                                    m_onConnectionCallBack(this, EConnectionState.SocketError, "Socket error:" + iReadError);
                                start_reconnect();
                                break;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    OnConnection(EConnectionState.SocketError, e.ToString());
                    if (m_onConnectionCallBack != null)
                        m_onConnectionCallBack(this, EConnectionState.SocketError, e.ToString());
                    start_reconnect();
                }

            } while (!m_pThreadMonitor.Join(1));

        }

        private void thread_command()
        {
            add_flags((int)EStatus.Ready);
            OnReady();
            if (m_onReadyCallBack != null)
                m_onReadyCallBack(this);

            do
            {
                if (has_flags((int)EStatus.ExitThread))
                    break;

                if (!is_connected())
                {
                    OnConnection(EConnectionState.CloseFromHost, "Closed from the host.");
                    if (m_onConnectionCallBack != null)
                        m_onConnectionCallBack(this, EConnectionState.CloseFromHost, "Closed from the host.");
                    start_reconnect();
                }

                try
                {

                    // Waits at most 1000 ms so ExitThread and the connection state are rechecked
                    // even when nothing is queued.
                    m_eventCmd.WaitOne(1000, false);

                    syvelinIEdenFrame frame = null;
                    m_safeAccess.WaitOne();
                    try
                    {
                        // One frame is taken per iteration, and Count is checked first so Dequeue
                        // is not called on an empty queue.
                        if (m_queueCmd.Count > 0)
                            frame = m_queueCmd.Dequeue();
                    }
                    catch (System.InvalidOperationException)
                    {
                        frame = null;
                    }
                    m_safeAccess.ReleaseMutex();

                    int iWriteError = 0;
                    if (frame != null)
                    {
                        send_frame(frame, out iWriteError);
                    }
                    else
                    {
                        // Reset happens only when the queue is empty, so the event stays set while
                        // frames remain and the next WaitOne returns at once.
                        m_eventCmd.Reset();
                    }

                    switch (iWriteError)
                    {
                        case 0:
                            break;
                        // A frame that could not be written within the timeout is not requeued.
                        case -1:
                            break;
                        case -2:
                            OnConnection(EConnectionState.CloseFromHost, "Closed from the host.");
                            if (m_onConnectionCallBack != null)
                                m_onConnectionCallBack(this, EConnectionState.CloseFromHost, "Closed from the host.");
                            start_reconnect();
                            break;
                        default:
                            OnConnection(EConnectionState.SocketError, "Socket error:" + iWriteError);
                            if (m_onConnectionCallBack != null)
                                m_onConnectionCallBack(this, EConnectionState.SocketError, "Socket error:" + iWriteError);
                            start_reconnect();
                            break;
                    }
                }
                catch (System.Exception e)
                {
                    OnConnection(EConnectionState.SocketError, e.ToString());
                    if (m_onConnectionCallBack != null)
                        m_onConnectionCallBack(this, EConnectionState.SocketError, e.ToString());
                    start_reconnect();
                }

            } while (!m_pThreadCommand.Join(1));
        }

        private bool is_connected()
        {
            if (m_pSocket != null)
            {
                try
                {
                    if (m_networkIsChangedCallBack == null)
                    {
                        // Without the delegate, counts IPv4 addresses of this host's DNS entry
                        // whose text occurs in the socket's local address; none means the local
                        // address the socket used is gone.
                        int iValidIpCount = 0;
                        IPHostEntry host = null;
                        host = Dns.GetHostEntry(Dns.GetHostName());
                        foreach (IPAddress ip in host.AddressList)
                        {
                            if (ip.AddressFamily == AddressFamily.InterNetwork)
                            {
                                IPEndPoint e = (IPEndPoint)(m_pSocket.Client.LocalEndPoint);
                                if (e.Address.ToString().Contains(ip.ToString()))
                                {
                                    iValidIpCount++;
                                }
                            }

                        }

                        if (iValidIpCount == 0)
                            return false;
                    }
                    else
                    {
                        // With the delegate set, its answer alone decides, and the socket itself
                        // is not checked.
                        return !m_networkIsChangedCallBack(this);
                    }
                    return true;
                }
                catch (System.Exception)
                {
                    // Any exception, such as from the DNS lookup or a closed socket, counts as
                    // disconnected.
                    return false;
                }

            }

            

            return false;
        }

        /// <summary>
        /// Poll takes microseconds, so 1000 ms becomes 1,000,000 µs; 0 or a negative value waits
        /// indefinitely (-1), and with no socket the result is false.
        /// </summary>
        private bool is_ready_to_receive(int ms = -1)
        {
            if (m_pSocket != null)
            {
                return m_pSocket.Client.Poll((ms > 0) ? (ms * 1000) : (-1), SelectMode.SelectRead);
            }

            return false;
        }

        private bool is_ready_to_send(int ms = -1)
        {
            if (m_pSocket != null)
            {
                return m_pSocket.Client.Poll((ms > 0) ? (ms * 1000) : (-1), SelectMode.SelectWrite);
            }

            return false;
        }

        /// <summary>
        /// Completion callback of BeginConnect; exceptions from EndConnect are swallowed, and a
        /// failure shows up as Connected being false in connect_sockets.
        /// </summary>
        private void connect_async(IAsyncResult ar)
        {
            syvelinEdenTcpClient sender = (syvelinEdenTcpClient)ar.AsyncState;
            sender.m_eventConnection.Set();
            try
            {
                sender.m_pSocket.EndConnect(ar);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Returns the first IPv4 address of this machine's DNS entry, or an empty string if it has
        /// none.
        /// </summary>
        private String LocalIPAddress()
        {
            IPHostEntry host;
            String localIP = String.Empty;
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    localIP = ip.ToString();
                    break;
                }
            }
            return localIP;
        }

        private void wait_async_connection_result()
        {
            // Waits with no timeout; only connect_async or Stop releases it.
            m_eventConnection.WaitOne(-1, false);
        }



        private void clear_queue_command()
        {
            m_safeAccess.WaitOne();
            m_queueCmd.Clear();
            m_safeAccess.ReleaseMutex();
        }

        /// <summary>
        /// True only if all requested bits are set: with m_status = Ready (4), has_flags(4) is true
        /// but has_flags(4 | 32) is false.
        /// </summary>
        private bool has_flags(int flags)
        {
            m_safeAccess.WaitOne();
            bool ret = ((m_status & flags) == flags) ? (true) : (false);
            m_safeAccess.ReleaseMutex();

            return ret;
        }

        private void add_flags(int flags)
        {
            m_safeAccess.WaitOne();
            m_status |= flags;
            m_safeAccess.ReleaseMutex();
        }

        private void remove_flags(int flags)
        {
            m_safeAccess.WaitOne();
            m_status &= ~flags;
            m_safeAccess.ReleaseMutex();
        }

        /// <summary>
        /// Replaces the whole status word, unlike add_flags, which ORs bits in.
        /// </summary>
        private void set_flags(int flags)
        {
            m_safeAccess.WaitOne();
            m_status = flags;
            m_safeAccess.ReleaseMutex();
        }

        /// <summary>
        /// A default instance lets GetUserName answer before Start is called.
        /// </summary>
        private Parameters m_prm = new Parameters();
        /// <summary>
        /// Replaced on every connect attempt and set to null by term_sockets.
        /// </summary>
        private TcpClient m_pSocket = null;
        /// <summary>
        /// Bit set of EStatus values, changed only through the flag helpers under m_safeAccess.
        /// </summary>
        private int m_status;
        /// <summary>
        /// Set from the authentication reply in connect_sockets.
        /// </summary>
        private uint m_uid;
    }

}
