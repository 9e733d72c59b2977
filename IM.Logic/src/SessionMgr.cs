/*
 * Tracks live sessions in a Hashtable keyed by account name and takes Session objects from a pool
 * of up to 10000 entries. Every lookup, insert and removal runs under a lock on the table, so
 * calls from several threads are serialized. The methods return 0 on success and negative codes
 * otherwise.
 */
using System;
using System.Collections;

using IM.Common;

namespace IM.Logic
{
    /// <summary>
    /// 会话管理
    /// </summary>
    class SessionMgr
    {
        private Hashtable m_sessionTable;
        private ObjectPool<Session> m_sessionPool;

        const int MAX_SESSION = 10000;

        /// <summary>
        /// 构造函数
        /// </summary>
        public SessionMgr()
        {
            // 10000 is only the table's starting capacity. The pool size passed below is what can
            // limit how many sessions exist.
            m_sessionTable = new Hashtable(MAX_SESSION);
            m_sessionPool = new ObjectPool<Session>(MAX_SESSION);
        }
        /// <summary>
        /// 查找会话
        /// </summary>
        /// <param name="strAccount">账号</param>
        /// <param name="session">会话</param>
        /// <returns>查找结果</returns>
        public int FindSession(string strAccount,ref Session session)
        {
            int nRst = -1;

            // 参数检查
            if (strAccount == null)
            {
                // -2 means a null account, and -1 (the initial nRst) means no session for that
                // account.
                return -2;
            }

            // 加锁
            lock (m_sessionTable)
            {
                // 查找会话
                if (m_sessionTable.Contains(strAccount))
                {
                    session = (Session)m_sessionTable[strAccount];
                    nRst = 0;
                }
            }

            return nRst;
        }
        /// <summary>
        /// 创建会话
        /// </summary>
        /// <param name="strAccount">账号</param>
        /// <param name="session">会话</param>
        /// <returns>创建结果</returns>
        public int CreateSession(string strAccount,ref Session session)
        {
            // 参数检查
            if( strAccount == null)
            {
                return -2;
            }

            // 加锁
            lock (m_sessionTable)
            {
                // 查找会话
                if (m_sessionTable.Contains(strAccount))
                {
                    session = (Session)m_sessionTable[strAccount];
                    // -1 here means the account already has a session, and that existing session
                    // is returned through the ref parameter.
                    return -1;
                }

                // 获取Session对象
                session = m_sessionPool.CreateObject();
                if (session == null)
                {
                    // -3 means the pool returned no object, and the table is left unchanged.
                    return -3;
                }

                // 创建会话
                m_sessionTable[strAccount] = session;
            }

            return 0;
        }
        /// <summary>
        /// 删除会话
        /// </summary>
        /// <param name="session">会话</param>
        public void DeleteSession(Session session)
        {
            // 参数检查
            if (session == null || session.Account == null)
            {
                // The table key is session.Account, so a session without an account cannot be
                // looked up or removed.
                return;
            }

            // 加锁
            lock (m_sessionTable)
            {
                // 删除会话
                if (m_sessionTable.Contains(session.Account))
                {
                    // The session is returned to the pool whether or not it was found in the
                    // table.
                    m_sessionTable.Remove(session.Account);
                }

                // 释放会话
                m_sessionPool.FreeObject(session);
            }
        }
    }
}
