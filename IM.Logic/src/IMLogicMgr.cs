/*
 * Keeps one shared logic server. The sink passed to the first CreateLogicServer call is wired into
 * it, and later calls return that same server and ignore their argument.
 */
using System.Timers;

using IM.Common;

namespace IM.Logic
{
    /// <summary>
    /// 逻辑服务器管理
    /// </summary>
    public class IMLogicMgr
    {
        private static IHanleServer m_hanleServer = null;

        /// <summary>
        /// IMLogicMgr构造函数
        /// </summary>
        public IMLogicMgr()
        {
        }
        /// <summary>
        /// 创建逻辑服务器
        /// </summary>
        /// <param name="handleSink">输出数据接口</param>
        /// <returns>IHanleServer接口</returns>
        public static IHanleServer CreateLogicServer(IHanleSink handleSink)
        {
            if (m_hanleServer == null)
            {
                m_hanleServer = new IMLogic(handleSink);
            }

            return m_hanleServer;
        }
    }
}
