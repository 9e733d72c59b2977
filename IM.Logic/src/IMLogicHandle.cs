/*
 * Runs one worker that takes client packets from a ring buffer on its own thread and answers them.
 * OnReceiveFromClient, called from outside, copies a packet into the ring buffer and signals an
 * AutoResetEvent. Run sleeps on that event while the buffer is empty, then takes one packet at a
 * time and dispatches it by protocol id. For an account-verify request it checks the credentials
 * against IMDatabase and sends the result back through the sink. The reply reuses the NetHeader
 * parsed from the request.
 */
using System;
using System.Threading;

using IM.Common;

namespace IM.Logic
{
	/// <summary>
	/// 消息处理
	/// </summary>
	class IMLogicHandle
	{
		IHanleSink m_handleSink;
		RingBuffer m_c2sRingBuffer;		
		/// <summary>
		/// Overwritten by every request that is processed, then passed by ref with the reply, so
		/// each reply carries the header of the request it answers.
		/// </summary>
		NetHeader m_netHeader;	
		
		int m_nThreadIndex = 0;
		byte[] m_byBuffer;
		byte[] m_byTempC2SBuffer;
		byte[] m_byTempParseBuffer;		
			
		// 事件
		private AutoResetEvent m_dataRecvEvent;

       	private ProtocolMgr m_protocolMgr;
		private IMDatabase m_imDatabase;
 
		/// <summary>
  		/// 构造函数
		/// </summary>
		/// <param name="handleSink">数据处理Sink</param>
		public IMLogicHandle(IHanleSink handleSink)
		{
			m_handleSink = handleSink;
			m_c2sRingBuffer = new RingBuffer(0);
		    // All three buffers hold 10240 bytes, and OnReceiveFromClient rejects any packet
		    // longer than m_byTempC2SBuffer.
		    m_byBuffer = new byte[10240]; 
			m_byTempC2SBuffer = new byte[10240];
			m_byTempParseBuffer = new byte[10240];
			m_netHeader = new NetHeader();

			m_dataRecvEvent = new AutoResetEvent(false);	

			m_protocolMgr = new ProtocolMgr();
			m_imDatabase = new IMDatabase();
		}

		/// <summary>
		/// 初始化函数
		/// </summary>
		/// <returns>初始化结果</returns>
		public int Initialize()
		{
			return m_imDatabase.Initialize();
		}

        /// <summary>
        /// 创建处理主线程
        /// </summary>
        /// <param name="nIndex">索引</param>
		public void CreateThread(int nIndex)
		{
            m_nThreadIndex = nIndex;
			ThreadStart threadDelegate = new ThreadStart(Run);
            Thread newThread = new Thread(threadDelegate);
			// The thread is not marked as a background thread, so its endless loop keeps the
			// process alive.
			newThread.Start();
		}

		/// <summary>
		/// IsShouldBlock
		/// </summary>
		private void IsShouldBlock()
		{	
			// Blocks only when the buffer is empty. A Set made while data was still queued lets
			// the next WaitOne return at once.
			if(m_c2sRingBuffer.IsEmpty())
				m_dataRecvEvent.WaitOne();
		}

		/// <summary>
		/// Run
		/// </summary>		
		private void Run()
		{
			int nLen = 0;
			
			while (true)
			{
				//判断是否需要等待
				IsShouldBlock();
				// GetOnePack takes nLen by ref, so it is reset to the buffer capacity before every
				// call.
				nLen = m_byBuffer.Length;
				
				int nRet = m_c2sRingBuffer.GetOnePack(m_byBuffer,ref nLen);
				if( nRet < 0)
				{
					// On a negative result the loop goes straight back to the empty check without
					// the 1 ms sleep.
					continue;
				}
				if(nLen > 0)
				{
					ProcessRequest();										
				}	

				System.Threading.Thread.Sleep(1);
			}

		}

		/// <summary>
		/// 输出错误
		/// </summary>
		/// <param name="strInfo">输出信息</param>
		private void WriteInfoLog(string strInfo)
		{
			// 日志输出
			Console.WriteLine(strInfo);
		}

		/// <summary>
		/// 处理网关请求
		/// </summary>
		private int ProcessRequest()
		{
			///< 解析数据头
			m_netHeader.FromBytes(m_byBuffer,0);

			int nRst = 0;
			///< 解析协议头

            Array.Copy(m_byBuffer, NetHeader.SIZE, m_byTempParseBuffer, 0, m_byBuffer.Length - NetHeader.SIZE);

			// The protocol id is the UInt16 at offset 4 of the body that follows the NetHeader.
			IMProtocolDef protocolDef = (IMProtocolDef)BitConverter.ToUInt16(m_byTempParseBuffer,4);
			switch(protocolDef)
			{
				case (IMProtocolDef.im_c2s_account_verify):
				{
					nRst = ProcessUserLogin(m_byTempParseBuffer);
					break;
				}
				default:
				{
					WriteInfoLog("unsuport protocol");
					break;
				}
			}
			
			return nRst;
		}

		/// <summary>
		/// 发送到客户端
		/// </summary>
		/// <param name="szData">发送数据</param>
		/// <param name="nDataLen">数据长度</param>
		/// <returns>0 成功 其他 失败</returns>
		private int SendToClient(byte[] szData,int nDataLen)
		{
			if(m_handleSink != null)
			{
				// m_netHeader still holds the header of the request being processed, so the reply
				// goes back to its sender.
				return m_handleSink.OnSendToClient(szData,nDataLen,ref m_netHeader);
			}
			return -1;
		}

		/// <summary>
		/// 唤醒处理线程
		/// </summary>
		private void Wakeup()
		{
			m_dataRecvEvent.Set();
		}

		/// <summary>
		/// 收取gw消息
		/// </summary>
		/// <param name="bData">数据</param>
		/// <param name="nBeginIndex">起始位置</param>
		/// <param name="nDataLen">长度</param>
		/// <returns>所处索引</returns>
		public int OnReceiveFromClient(byte[] bData,int nBeginIndex,uint nDataLen)
		{
            if(nDataLen == 0)
                return -1;
            // The sum is done in long so that a large nBeginIndex plus nDataLen cannot wrap
            // around. For example, start 10 and length 20 against a 25-byte array gives 30 > 25,
            // so the packet is rejected.
            if(bData == null || nBeginIndex < 0 || nDataLen > (uint)m_byTempC2SBuffer.Length
                || (long)nBeginIndex + nDataLen > bData.Length)
                return -1;
			Array.Copy(bData, nBeginIndex, m_byTempC2SBuffer, 0, nDataLen);
			int nRetVal = m_c2sRingBuffer.AppendOnePack(m_byTempC2SBuffer,(int)nDataLen);
			// Wakeup runs even if AppendOnePack failed. The worker then re-checks the buffer
			// before it blocks again.
			Wakeup();
			return nRetVal;
		}

		/// <summary>
		/// 处理账号验证
		/// </summary>
		/// <param name="byPackData">数据</param>
		/// <returns>处理结果</returns>
		private int ProcessUserLogin(byte[] byPackData)
		{
			c2s_account_verify c2s_account_verify = m_protocolMgr.c2s_account_verify;
            c2s_account_verify.FromBytes(byPackData);

			string strAccount = c2s_account_verify.szAccount;
			string strPwd = c2s_account_verify.szPassword;

			int account_id = 0;
			bool bVerifyRst = m_imDatabase.VerifyAccount(strAccount, strPwd, ref account_id);

			s2c_account_verify_result s2c_account_verify_result = m_protocolMgr.s2c_account_verify_result;
			s2c_account_verify_result.Init();
			// Defaults to the account-or-password error and is raised to success only after the
			// database confirms the credentials.
			s2c_account_verify_result.nVerifyResult = (int)IMResult.err_im_account_or_pwd;
			s2c_account_verify_result.szAccount = strAccount;
			if (bVerifyRst)
			{
				s2c_account_verify_result.nVerifyResult = (int)IMResult.im_success;
				// Profile fields are filled only for a verified account; a failed login sends just
				// the result code and account name.
				m_imDatabase.GetAccountDetail(ref s2c_account_verify_result,account_id);
			}
				
			byte[] byNetStream = s2c_account_verify_result.ToBytes();
			SendToClient(byNetStream, byNetStream.Length);

			return 0;
		}
	}
}
