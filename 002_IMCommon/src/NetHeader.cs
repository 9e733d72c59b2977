/*
 * Internal flag values and the per-connection header struct passed with data between the network
 * layer and its handler or sink; InnerFlag values start at 1001.
 */
using System;
using System.Net.Sockets;

namespace IM.Common
{
    //系统关键值
    public enum InnerFlag
    {
        INNERFLAG_NONE = 1001,                      //1001关键值
        INNERFLAG_CLEAR_CLIENT = 1002,              //1002 清理
        INNERFLAG_LOGIC_REQUEST_CLOSE_SOCKET = 1003,//逻辑层想要关闭SOCKET
        INNERFLAG_NOTIFY_SOCKET_CLOSE = 10005,      //通知逻辑层SOCKET已关闭

    }

    public struct NetHeader
    {
        public int m_nSocketIndex;

        public DateTime m_createTime;

        public UInt32 m_uSocketCount;

        InnerFlag m_nInnerFlag;
    }
}
