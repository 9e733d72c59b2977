/*
 * Acts as the logic server that sits between the network side and the worker handles. Incoming
 * client data is handed to a worker handle's queue. Each handle is given this object as its sink,
 * so its replies come back through OnSendToClient, which forwards them to the outer sink.
 * GetPackageLen tells the network side when a complete length-prefixed packet has arrived.
 */
using System;
using System.Timers;

using IM.Common;

namespace IM.Logic
{
	/// <summary>
	/// 逻辑处理
	/// </summary>
	internal class IMLogic : IHanleServer,IHanleSink
	{
		IHanleServer m_logicServer = null;
		IHanleSink m_handleSink = null;
		LogConfig logConfig;
		IMLogicHandle[] m_logicHandles;
		SessionMgr m_sessionMgr;

		/// <summary>
		/// LogicMgr构造函数
		/// </summary>
		/// <param name="handleSink">数据处理Sink</param>
		public IMLogic(IHanleSink handleSink)
		{
			m_handleSink = handleSink;
			// logConfig is a struct field, so it can be assigned without being constructed. Here
			// the worker count is fixed at one.
			logConfig.nHandleThreadNum = 1;
			m_sessionMgr = new SessionMgr();

			m_logicHandles = new IMLogicHandle[logConfig.nHandleThreadNum];
			for(int i = 0;i < logConfig.nHandleThreadNum; i++ )
			{
				// Each handle gets this object as its sink, so its replies go through
				// OnSendToClient below. Each handle's database is initialized before its thread
				// starts.
				m_logicHandles[i] = new IMLogicHandle(this);
				m_logicHandles[i].Initialize();
				m_logicHandles[i].CreateThread(i);
			}
		}

		/// <summary>
		/// 接收数据
		/// </summary>
		/// <param name="bData">数据</param>
		/// <param name="nBeginIndex">起始位置</param>
		/// <param name="nDataLen">长度</param>
		/// <returns>所处索引</returns>
		public int OnReceiveFromClient(byte[] bData,int nBeginIndex,uint nDataLen)
		{
			// Every packet goes to handle 0 whatever the thread count is, and the return value is
			// always 0.
			m_logicHandles[0].OnReceiveFromClient(bData,nBeginIndex,nDataLen);
			return 0;
		}

		/// <summary>
		/// 获取当前ragment长度
		/// </summary>
		/// <param name="szData">数据</param>
		/// <param name="nOffset">偏移</param>
		/// <param name="nLen">已经接收的长度</param>
		/// <returns>包长度</returns>
		public uint GetPackageLen(byte[] szData,int nOffset,uint nLen)
		{
			// The first four bytes at nOffset are read in machine byte order as the packet length.
			uint pkglen = System.BitConverter.ToUInt32(szData,nOffset);
			// Returns 0 until a full packet is present. For example, with a length of 8, 6
			// received bytes give 0 and 10 received bytes give 8.
			if(nLen <= 4 || nLen < pkglen)
			{
				return 0;
			}
			return pkglen;
		}

		/// <summary>
		/// 设置消息回调接口
		/// </summary>
		/// <param name="iSink">回调接口</param>
		public void SetHandleSink(IHanleSink iSink)
		{
			m_handleSink = iSink;
		}

		/// <summary>
		/// 发送数据到客户端
		/// </summary>
		/// <param name="bData">数据</param>
		/// <param name="nDataLen">数据长度</param>
		/// <returns>所处索引</returns>
		public int OnSendToClient(byte[] bData,int nDataLen,ref NetHeader header)
		{
			if(m_handleSink == null)
			{
				// -1 tells the handle that nothing could be sent because no outer sink is set.
				return -1;
			}
			return m_handleSink.OnSendToClient(bData,nDataLen,ref header);
		}
	}
    /// <summary>
    /// 日志配置
    /// </summary>
	struct LogConfig
	{
		/// <summary>
		/// 处理线程数
		/// </summary>
		public int nHandleThreadNum;
    }
}
