/*
 * Records which account a session belongs to and which worker thread index it is tied to. It
 * starts with -1 as the thread index and an empty account until these are set.
 */
namespace IM.Logic
{
    /// <summary>
    /// 会话
    /// </summary>
    class Session
    {
        public Session()
        {
            m_nThreadIndex = -1;
            m_strAccount = string.Empty;
        }
        /// <summary>
        /// 账号
        /// </summary>
        public string Account
        {
            get { return m_strAccount; }
            set { m_strAccount = value; }
        }
        /// <summary>
        /// 线程索引
        /// </summary>
        public int ThreadIndex
        {
            get { return m_nThreadIndex; }
            set { m_nThreadIndex = value; }
        }

        private int m_nThreadIndex;
        private string m_strAccount;

    }
}
