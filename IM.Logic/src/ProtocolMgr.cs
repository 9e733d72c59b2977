/*
 * Holds one account-verify request object and one account-verify result object, both created in
 * the constructor. IMLogicHandle gets them through the read-only properties before decoding a
 * request or filling in a reply.
 */
namespace IM.Logic
{
    /// <summary>
    /// IM协议管理
    /// </summary>
    class ProtocolMgr
    {
        public IM.Common.c2s_account_verify m_c2s_account_verify;
        public IM.Common.s2c_account_verify_result m_s2c_account_verify_result;

        public ProtocolMgr()
        {
            m_c2s_account_verify = new IM.Common.c2s_account_verify();
            m_s2c_account_verify_result = new IM.Common.s2c_account_verify_result();
        }

        /// <summary>
        /// 账号验证
        /// </summary>
        public IM.Common.c2s_account_verify c2s_account_verify
        {
            get { return m_c2s_account_verify; }
        }
        /// <summary>
        /// 账号验证响应
        /// </summary>
        public IM.Common.s2c_account_verify_result s2c_account_verify_result
        {
            get { return m_s2c_account_verify_result; }
        }
    }
}
