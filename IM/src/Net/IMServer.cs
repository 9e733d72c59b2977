/*
 * Runs a TCP server that accepts connections asynchronously, gives each one a slot in a fixed
 * array, and splits the bytes it receives into packages for a logic module created by IMLogicMgr.
 * Each package is passed on with a connection header in front of it. Slots are linked by index
 * into a free list and a used list, and both lists are changed only under a lock on the slot
 * array. CreateSocketInfo moves a slot from free to used, and ClearSocketInfo moves it back and
 * returns its SocketAsyncEventArgs to the pool. Initialize must run before StartServer. Replies
 * come back through OnSendToClient.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using IM.Common;
using IM.Logic;

namespace IM.Net
{
    /// <summary>
    /// State for one connection slot. Because this is a struct, every change is made through
    /// m_socketInfos[i] itself, since a local copy would leave the array unchanged. The first
    /// NetHeader.SIZE bytes of the receive buffer are kept free for a header, and the bytes from
    /// m_nReadBeginIndex up to m_nReadEndIndex are received but not yet passed on.
    /// </summary>
    struct SocketInfo            
    {
        /// <summary>
        /// OnSendToClient compares the creation time and connection count held here with the
        /// caller's header. This keeps a reply meant for a closed connection from reaching a later
        /// connection that reuses the slot.
        /// </summary>
        public NetHeader m_netHeader;
        public Socket m_socket;
        public byte[] m_szRecvBuffer;
        public byte[] m_szSendBuffer;
        public DateTime m_lastRecvTime; 	//最后接收到数据的时间   
        /// <summary>
        /// Set after the first successful receive. CheckTimeout uses it to choose between
        /// m_nSocketTimeout and m_nConnTimeout.
        /// </summary>
        public bool m_bSendData;			//是否发送数据
        /// <summary>
        /// Links to the next and previous slot in whichever list holds this slot, with -1 ending
        /// the list.
        /// </summary>
        public int m_nNextIndex;		
        public int m_nPrevIndex;			
        public int m_nReadBeginIndex;		
        public int m_nReadEndIndex;
        /// <summary>
        /// CheckTimeout and OnSendToClient clear this to mark a slot as closing, and
        /// ReceiveClientData releases any slot it finds cleared.
        /// </summary>
        public bool m_bUsed;
        public SocketAsyncEventArgs m_socketArgs;

        /// <summary>
        /// Buffers are allocated here once per slot and kept for the life of the server.
        /// m_socketArgs stays null until ProcessAccept takes one from the pool.
        /// </summary>
        public void Init(int nSendBufLen, int nRecvBufLen)
        {
            m_socket = null;
            m_nReadBeginIndex = 0;
            m_nReadEndIndex = 0;
            m_szRecvBuffer = new byte[nRecvBufLen];
            m_szSendBuffer = new byte[nSendBufLen];
            m_lastRecvTime = DateTime.MinValue;

            m_netHeader = new NetHeader();
            m_netHeader.m_createTime = 0;
            m_netHeader.m_nRecvPackCount = 0;

            m_netHeader.m_nSocketIndex = -1;
            m_netHeader.m_uSocketCount = 0;        
            m_bUsed = false;

            m_socketArgs = null;
        }

    }

    enum RunFlag            
    {
        RUNFLAG_RUNING = 0       
        ,RUNFLAG_STOP            
        ,RUNFLAG_INIT            
    }

    /// <summary>
    /// CheckTimeout reads both timeouts as elapsed seconds, and sleeps m_nCheckSocketTime seconds
    /// between its passes.
    /// </summary>
    struct ConfigInfo
    {
        public int m_nListenPort;        
        public IPAddress m_listenAddr;
        public int m_nMaxConnClients;    
        public int m_nSocketTimeout;
        public int m_nConnTimeout;
        public int m_nSendTimeout;    
        public int m_nRecvTimeout;
        public int m_nTcpBufLen;         
        public int m_nSocketSendBufLen;  
        public int m_nSocketRecvBufLen;  
        public int m_nMaxClientLen;
        public int m_nWriteStatTime;
        public int m_nCheckSocketTime;
    }

    class IMServer : IM.Common.IHanleSink
    {
        private SocketInfo[] m_socketInfos;
        private SocketAsyncEventArgsPool m_pool;
        private RunFlag m_runFlag;
        private Socket m_listenSocket;
        private IPEndPoint m_localEndPoint;
        private uint m_nClientSocketCount;
        private Semaphore m_acceptSemaphore;
        private int m_nFreeHeaderIndex;
        private int m_nUsedHeaderIndex;
        private ConfigInfo m_configInfo;
        private DateTime m_lastCheckTime = DateTime.Now;
        private int m_nBeginSocketIndex;
        private IM.Common.IHanleServer m_handleServer;

        public IMServer()
        {

        }

        /// <summary>
        /// Fills fixed values and always returns true.
        /// </summary>
        public bool LoadConfig()
        {          
            m_configInfo.m_nConnTimeout = 30;
            m_configInfo.m_listenAddr = IPAddress.Parse("127.0.0.1");
            m_configInfo.m_nListenPort = 10002;
            m_configInfo.m_nMaxClientLen = 10240;
            m_configInfo.m_nMaxConnClients = 10000;
            m_configInfo.m_nSocketTimeout = 30000;
            m_configInfo.m_nTcpBufLen = 10240;
            m_configInfo.m_nWriteStatTime = 50000;
            m_configInfo.m_nSocketRecvBufLen = 10240;
            m_configInfo.m_nSocketSendBufLen = 10240;
            m_configInfo.m_nCheckSocketTime = 1;
            m_configInfo.m_nSendTimeout = 1000;
            m_configInfo.m_nRecvTimeout = 1000;

            return true;
        }

        /// <summary>
        /// Builds the endpoint, the slot lists and a pool holding one SocketAsyncEventArgs per
        /// slot, each wired to IO_Completed. It then creates the logic module and returns false if
        /// that yields null.
        /// </summary>
        public bool Initialize()
        {
            if(!LoadConfig())
            {
                Console.WriteLine("initialize failed, LoadConfig");
                return false;
            }

            m_localEndPoint = new IPEndPoint(m_configInfo.m_listenAddr, m_configInfo.m_nListenPort);

            //socket info数组初始化 
            InitSocketInfo();

            //初始化socketargs
            m_pool = new SocketAsyncEventArgsPool(m_configInfo.m_nMaxConnClients);
            for (int index = 0; index < m_configInfo.m_nMaxConnClients; index++)
            {
                SocketAsyncEventArgs socketArgs = new SocketAsyncEventArgs();
                // Replaced by the slot index when ProcessAccept pops these args.
                socketArgs.UserToken = 0;
                socketArgs.Completed += new EventHandler<SocketAsyncEventArgs>(IO_Completed);
                m_pool.Push(socketArgs);
            }

            m_handleServer = IMLogicMgr.CreateLogicServer(this);
            if(null == m_handleServer)
            {
                WriteErrorLog("load logic dll failed");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Binds with a backlog of 100 and posts the first accept. It then starts the timeout
        /// thread, which as a foreground thread with an endless loop keeps the process alive.
        /// </summary>
        public void StartServer()
        {
            m_listenSocket = new Socket(m_localEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            m_listenSocket.Bind(m_localEndPoint);
            m_listenSocket.Listen(100);

            this.PostAccept(null);


            ThreadStart threadStart = new ThreadStart(this.CheckTimeout);
            Thread threadCheckSocket = new Thread(threadStart);
            threadCheckSocket.Start();
        }

        /// <summary>
        /// Builds the free list in index order, 0→1→…→N-1, ending at -1, and leaves the used list
        /// empty. With N = 3, the free head is 0, the next links are 1, 2, -1, and the used head is
        /// -1.
        /// </summary>
        private void InitSocketInfo()
        {
            m_nClientSocketCount = 0;
            m_socketInfos = new SocketInfo[m_configInfo.m_nMaxConnClients];

            for (int index = 0; index < m_configInfo.m_nMaxConnClients; index++)
            {
                m_socketInfos[index].Init(m_configInfo.m_nSocketSendBufLen, m_configInfo.m_nSocketRecvBufLen);
                m_socketInfos[index].m_netHeader.m_nSocketIndex = index;
                m_socketInfos[index].m_nNextIndex = index + 1;
                m_socketInfos[index].m_nPrevIndex = index - 1;
            }
            m_socketInfos[m_configInfo.m_nMaxConnClients - 1].m_nNextIndex = -1;

            m_nFreeHeaderIndex = 0;
            m_nUsedHeaderIndex = -1;
        }

        /// <summary>
        /// Reuses one SocketAsyncEventArgs for every accept; it is separate from the pool.
        /// AcceptSocket is cleared so AcceptAsync creates a new socket instead of using the one now
        /// owned by a slot. A false return means the accept completed synchronously and no
        /// Completed event will fire, so ProcessAccept is called directly.
        /// </summary>
        private void PostAccept(SocketAsyncEventArgs acceptArgs)
        {
            if(null == acceptArgs)
            {
                acceptArgs = new SocketAsyncEventArgs();
                acceptArgs.Completed += new EventHandler<SocketAsyncEventArgs>(Accept_Completed);
            }
            else
            {
                acceptArgs.AcceptSocket = null;
            }

            if(!m_listenSocket.AcceptAsync(acceptArgs))
            {
                this.ProcessAccept(acceptArgs);
            }
        }

        private void Accept_Completed(object sender, SocketAsyncEventArgs e)
        {
            this.ProcessAccept(e);
        }

        /// <summary>
        /// When no slot is free, the accepted socket is closed, and accepting simply continues.
        /// </summary>
        private void ProcessAccept(SocketAsyncEventArgs e)
        {
            // A failed accept has no socket, so it takes no slot and accepting goes on.
            if (e.SocketError != SocketError.Success)
            {
                WriteErrorLog("accept failed, " + e.SocketError);
                PostAccept(e);
                return;
            }

            // Returns -1 when the free list is empty.
            int nSocketInfoIndex = this.CreateSocketInfo();
            if (nSocketInfoIndex == -1)
            {
                WriteErrorLog("createsocketinfo invalid index " + nSocketInfoIndex);
                this.CloseSocket(e.AcceptSocket);
            }
            else
            {
                // The creation time and the running connection count together identify this
                // connection for OnSendToClient.
                m_socketInfos[nSocketInfoIndex].m_netHeader.m_createTime = System.DateTime.Now.ToFileTime();
                m_socketInfos[nSocketInfoIndex].m_netHeader.m_nSocketIndex = nSocketInfoIndex;
                m_socketInfos[nSocketInfoIndex].m_netHeader.m_uSocketCount = ++m_nClientSocketCount;
                m_socketInfos[nSocketInfoIndex].m_netHeader.m_nRecvPackCount = 0;                

                m_socketInfos[nSocketInfoIndex].m_bSendData = false;
                m_socketInfos[nSocketInfoIndex].m_lastRecvTime = DateTime.Now;
                m_socketInfos[nSocketInfoIndex].m_socket = e.AcceptSocket;

                m_socketInfos[nSocketInfoIndex].m_socketArgs = m_pool.Pop();
                // Reading starts after the reserved header bytes. The receive window therefore
                // covers the rest of the buffer, for example 10240 - SIZE bytes with the default
                // buffer length.
                m_socketInfos[nSocketInfoIndex].m_nReadBeginIndex = NetHeader.SIZE;
                m_socketInfos[nSocketInfoIndex].m_nReadEndIndex = NetHeader.SIZE;
                m_socketInfos[nSocketInfoIndex].m_socketArgs.SetBuffer(m_socketInfos[nSocketInfoIndex].m_szRecvBuffer, NetHeader.SIZE, 
                    m_configInfo.m_nSocketRecvBufLen - NetHeader.SIZE);
                // The completion handler finds the slot through this token.
                m_socketInfos[nSocketInfoIndex].m_socketArgs.UserToken = nSocketInfoIndex;
                
                // A false return means the data is already in the buffer and no Completed event
                // will fire.
                if(!m_socketInfos[nSocketInfoIndex].m_socket.ReceiveAsync(m_socketInfos[nSocketInfoIndex].m_socketArgs))
                {
                    this.ReceiveClientData(m_socketInfos[nSocketInfoIndex].m_socketArgs);
                }
             }

            // Accepting is posted again after every outcome.
            PostAccept(e);
             
        }

        /// <summary>
        /// Takes the head of the free list, pushes it onto the head of the used list and marks it
        /// used. It returns the slot index, or -1 when no slot is free.
        /// </summary>
        private int CreateSocketInfo()
        {
            int nIndex = -1;
            lock (m_socketInfos)
            {
                if (m_nFreeHeaderIndex >= 0)
                {
                    nIndex = m_nFreeHeaderIndex;
                    m_nFreeHeaderIndex = m_socketInfos[m_nFreeHeaderIndex].m_nNextIndex;
                    m_socketInfos[nIndex].m_nNextIndex = -1;
                }

                if (nIndex != -1)
                {
                    m_socketInfos[nIndex].m_nNextIndex = m_nUsedHeaderIndex;
                    if (m_nUsedHeaderIndex != -1)
                    {
                        m_socketInfos[m_nUsedHeaderIndex].m_nPrevIndex = nIndex;
                    }
                    m_nUsedHeaderIndex = nIndex;
                    m_socketInfos[nIndex].m_bUsed = true;
                }
            }

          return nIndex; 
        }

        /// <summary>
        /// Handles each receive completion. GetPackageLen on the logic module reports the length of
        /// the package starting at m_nReadBeginIndex, where 0 means there is not yet enough data to
        /// tell. The method then drops the connection if the package is too big, waits if the
        /// package is incomplete, or passes it on and moves past it. For example, if 150 bytes
        /// arrive and the first package is 100 bytes long, that package is passed on. If the next
        /// package reports 80 bytes, only 50 remain, so those 50 bytes are copied down to offset
        /// SIZE and the next receive starts at SIZE+50.
        /// </summary>
        private void ReceiveClientData(SocketAsyncEventArgs e)
        {
            int nSocketInfoIndex = (int)e.UserToken;
            // Args returned to the pool carry -1, so a late completion on them ends here.
            if(nSocketInfoIndex<0 || nSocketInfoIndex > m_configInfo.m_nMaxConnClients)
            {
                return;
            }

            // Slots closed by CheckTimeout or OnSendToClient reach this point once their receive
            // completes, and are released here.
            if(!m_socketInfos[nSocketInfoIndex].m_bUsed)
            {
                this.ClearSocketInfo(nSocketInfoIndex);
                return;
            }

            try
            {
                // Zero bytes means the peer has closed the connection.
                if (e.BytesTransferred>0 && e.SocketError == SocketError.Success)
                {
                    m_socketInfos[nSocketInfoIndex].m_lastRecvTime = DateTime.Now;
                    m_socketInfos[nSocketInfoIndex].m_bSendData = true;
                    m_socketInfos[nSocketInfoIndex].m_nReadEndIndex += e.BytesTransferred;

                    uint nTotalDataLen = (uint)(m_socketInfos[nSocketInfoIndex].m_nReadEndIndex - m_socketInfos[nSocketInfoIndex].m_nReadBeginIndex);
                    while (nTotalDataLen != 0)
                    {
                        uint nPackageLen = m_handleServer.GetPackageLen(m_socketInfos[nSocketInfoIndex].m_szRecvBuffer, 
                            m_socketInfos[nSocketInfoIndex].m_nReadBeginIndex,nTotalDataLen);
                        // The second limit ensures a whole package still fits after the data is
                        // compacted to offset SIZE.
                        if(nPackageLen > m_configInfo.m_nMaxClientLen
                            || nPackageLen > m_configInfo.m_nSocketRecvBufLen - NetHeader.SIZE)
                        {
                            WriteErrorLog("client package too big, " + nPackageLen);
                            ClearSocketInfo(nSocketInfoIndex);
                            return;
                        }
                        else if (0==nPackageLen)
                        {
                            break;
                        }
                        else if (nPackageLen > nTotalDataLen)
                        {
                            WriteInfoLog("recv part package, left " + (nPackageLen - nTotalDataLen));
                            break;
                        }
                        else 
                        {
                            nTotalDataLen -= nPackageLen;

                            // Counted before the header is written, so the header the logic module
                            // sees includes this package.
                            m_socketInfos[nSocketInfoIndex].m_netHeader.m_nRecvPackCount++;

                            // The header goes into the SIZE bytes just before the package. Those
                            // bytes are either the reserved prefix or the tail of the package
                            // already passed on, so no unread data is overwritten. For example,
                            // with SIZE 25 and a package at offset 125, the header fills 100..124
                            // and the logic module gets offset 100 with length package + 25.
                            m_socketInfos[nSocketInfoIndex].m_netHeader.ToBytes(m_socketInfos[nSocketInfoIndex].m_szRecvBuffer, m_socketInfos[nSocketInfoIndex].m_nReadBeginIndex-NetHeader.SIZE);
                            m_handleServer.OnReceiveFromClient(m_socketInfos[nSocketInfoIndex].m_szRecvBuffer, m_socketInfos[nSocketInfoIndex].m_nReadBeginIndex - NetHeader.SIZE, nPackageLen+(uint)NetHeader.SIZE);

                            m_socketInfos[nSocketInfoIndex].m_nReadBeginIndex += (int)nPackageLen;
                        }

                    }

                    // When nothing is left, the indices reset to the start so the receive window
                    // covers the whole buffer again.
                    if(0==nTotalDataLen)
                    {
                        m_socketInfos[nSocketInfoIndex].m_nReadBeginIndex = NetHeader.SIZE;
                        m_socketInfos[nSocketInfoIndex].m_nReadEndIndex = NetHeader.SIZE;                      
                    }
                    else
                    {
                        // Moves the partial package down to just after the reserved bytes.
                        // Array.Copy handles the overlapping source and target correctly.
                        Array.Copy(m_socketInfos[nSocketInfoIndex].m_szRecvBuffer, m_socketInfos[nSocketInfoIndex].m_nReadBeginIndex,
                            m_socketInfos[nSocketInfoIndex].m_szRecvBuffer, NetHeader.SIZE, nTotalDataLen);
                        m_socketInfos[nSocketInfoIndex].m_nReadBeginIndex = NetHeader.SIZE;
                        m_socketInfos[nSocketInfoIndex].m_nReadEndIndex = (int)nTotalDataLen + NetHeader.SIZE;
                    }

                    // The next receive fills only the free tail after the kept bytes.
                    e.SetBuffer(m_socketInfos[nSocketInfoIndex].m_nReadEndIndex, m_configInfo.m_nSocketRecvBufLen - m_socketInfos[nSocketInfoIndex].m_nReadEndIndex);
                   
                    // A synchronous completion is handed to the thread pool rather than handled by a
                    // nested call, so a client that sends fast cannot run the stack out.
                    if(!m_socketInfos[nSocketInfoIndex].m_socket.ReceiveAsync(e))
                    {
                        ThreadPool.QueueUserWorkItem(delegate { this.ReceiveClientData(e); });
                    }


                }
                else
                {
                    ClearSocketInfo(nSocketInfoIndex);
                }
            }
            catch(System.Exception exc)
            {                
                WriteInfoLog(exc.Message);
                ClearSocketInfo(nSocketInfoIndex);
            }
        }

        private void WriteInfoLog(string strInfo)
        {
            Console.WriteLine(strInfo);
        }

        private void WriteErrorLog(string strErr)
        {
            Console.WriteLine(strErr);
        }

        /// <summary>
        /// Prints the clients connected now, the slots on the used list, and the connections
        /// accepted since start.
        /// </summary>
        public void PrintStatistic()
        {
            int nUsedCount = 0;
            lock (m_socketInfos)
            {
                // The walk runs under the lock, so it sees a consistent list. Slots marked unused
                // but not yet released are still counted.
                for (int index = m_nUsedHeaderIndex; index != -1; index = m_socketInfos[index].m_nNextIndex)
                {
                    nUsedCount++;
                }
            }
            Console.WriteLine("clients connected: " + nUsedCount + ", connections accepted: " + m_nClientSocketCount);
        }

        /// <summary>
        /// Unlinks the slot from the used list, using the head case or the previous link, and
        /// pushes it onto the free list. It then returns the args to the pool and closes the
        /// socket, all under the slot lock.
        /// </summary>
        private void ClearSocketInfo(int nIndex)
        {
            if(nIndex<0 || nIndex>m_configInfo.m_nMaxConnClients)
            {
                WriteInfoLog("clearsocketinfo , invalid index " + nIndex);
                return;
            }

            lock(m_socketInfos)
            {
                if(nIndex == m_nUsedHeaderIndex)
                {
                    m_nUsedHeaderIndex = m_socketInfos[m_nUsedHeaderIndex].m_nNextIndex;
                    if(m_nUsedHeaderIndex != -1)
                    {
                        m_socketInfos[m_nUsedHeaderIndex].m_nPrevIndex = -1;
                    }
                }
                else
                {
                    m_socketInfos[m_socketInfos[nIndex].m_nPrevIndex].m_nNextIndex = m_socketInfos[nIndex].m_nNextIndex;
                    if(m_socketInfos[nIndex].m_nNextIndex != -1)
                    {
                        m_socketInfos[m_socketInfos[nIndex].m_nNextIndex].m_nPrevIndex = m_socketInfos[nIndex].m_nPrevIndex;
                    }
                }

                m_socketInfos[nIndex].m_nNextIndex = m_nFreeHeaderIndex;
                if(m_nFreeHeaderIndex!=-1)
                {
                    m_socketInfos[m_nFreeHeaderIndex].m_nPrevIndex = nIndex;
                }

                m_socketInfos[nIndex].m_nPrevIndex = -1;
                m_socketInfos[nIndex].m_bUsed = false;
                m_nFreeHeaderIndex = nIndex;

                // Lets a completion that arrives late on these args be ignored by the range check
                // in ReceiveClientData.
                m_socketInfos[nIndex].m_socketArgs.UserToken = -1;
                m_pool.Push(m_socketInfos[nIndex].m_socketArgs);

                this.CloseSocket(m_socketInfos[nIndex].m_socket);

            }
        }

        /// <summary>
        /// Shutdown throws on a socket that is not connected, so its error is ignored, and Close
        /// still runs in the finally block.
        /// </summary>
        private void CloseSocket(Socket s)
        {
            try
            {
                s.Shutdown(SocketShutdown.Both);                
            }
            catch (System.Exception)
            {
                ;
            }
            finally
            {
                s.Close();
            }
        }


        /// <summary>
        /// Runs forever on its own thread, walking the used list under the lock every
        /// m_nCheckSocketTime seconds. The walk ends at the list end or at the first slot already
        /// marked unused. With the defaults, a client that connects and never sends is closed once
        /// more than 30 seconds have passed.
        /// </summary>
        private void CheckTimeout()
        {
            while(true)
            {
                Thread.Sleep(m_configInfo.m_nCheckSocketTime*1000);
                lock(m_socketInfos)
                {
                    int index = m_nUsedHeaderIndex;
                    while(index != -1 && m_socketInfos[index].m_bUsed)
                    {
                        TimeSpan ss = DateTime.Now - m_socketInfos[index].m_lastRecvTime;
                        if(m_socketInfos[index].m_bSendData)
                        {
                            if(ss.TotalSeconds > m_configInfo.m_nSocketTimeout)
                            {
                                WriteInfoLog("client has not send a package in "+ss +"seonds");
                                m_socketInfos[index].m_bUsed = false;
                                // Closing the socket makes its pending receive complete, and
                                // ReceiveClientData then releases the slot.
                                this.CloseSocket(m_socketInfos[index].m_socket);
                                
                            }
                        }
                        else
                        {
                            if(ss.TotalSeconds > m_configInfo.m_nConnTimeout)
                            {
                                WriteInfoLog("client connect server, has not send a package " + ss + "seonds");
                                m_socketInfos[index].m_bUsed = false;
                                this.CloseSocket(m_socketInfos[index].m_socket);
                            }
                        }

                        index = m_socketInfos[index].m_nNextIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Raised only for args from the pool. Receive completions go to ReceiveClientData, and all
        /// other operations are ignored.
        /// </summary>
        private void IO_Completed(object sender, SocketAsyncEventArgs e)
        {
            switch(e.LastOperation)
            {
                case SocketAsyncOperation.Receive:
                    ReceiveClientData(e);
                    break;
                case SocketAsyncOperation.Send:
                    break;
                default:
                    break;
            }
        }

        #region interface
        /// <summary>
        /// The logic module calls this with the header it received. It returns -1 when the slot's
        /// creation time or count no longer match, and 0 otherwise, even after a send failure. Send
        /// may transfer fewer bytes than asked, so the loop continues from the offset already sent
        /// until all nDataLen bytes are out.
        /// </summary>
        public int OnSendToClient(byte[] bData,int nDataLen,ref NetHeader header)
        {
            int nIndex = header.m_nSocketIndex;

            if(m_socketInfos[nIndex].m_netHeader.m_createTime != header.m_createTime
                || m_socketInfos[nIndex].m_netHeader.m_uSocketCount != header.m_uSocketCount)
            {
                WriteInfoLog("invalid index " + nIndex);
                return -1;
            }

            try
            {

                int nLeftLen = nDataLen;
                int nActSending = 0;
                while (nLeftLen > 0)
                {
                    int nSendSize = m_socketInfos[nIndex].m_socket.Send(bData,nActSending,nLeftLen,SocketFlags.None);

                    nLeftLen -= nSendSize;
                    nActSending += nSendSize;

                }
            }
            catch(System.Net.Sockets.SocketException)
            {
                WriteInfoLog("senddata failed socket index " + nIndex);
                // As in CheckTimeout, the slot is only marked unused and its socket closed. The
                // receive then releases it, so a slot is never released twice.
                m_socketInfos[nIndex].m_bUsed = false;
                this.CloseSocket(m_socketInfos[nIndex].m_socket);
            }
            catch (System.Exception exc)
            {
                WriteInfoLog(exc.Message);
                m_socketInfos[nIndex].m_bUsed = false;
                this.CloseSocket(m_socketInfos[nIndex].m_socket);
            }
            return 0;
        }
        #endregion


    }
}
