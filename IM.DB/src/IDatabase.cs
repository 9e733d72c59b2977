using System.Data;

namespace IM.DB
{
    /**
     * 所有数据接口类必须实现该接口
     */
    public interface IDatabase
    {
        /// <summary>
        /// 数据库初始化函数
        /// </summary>
        /// <returns>返回-1表示失败，返回0表示成功</returns>
        int Initialize();

        /// <summary>
        /// 执行插入、修改、删除数据的操作
        /// </summary>
        /// <param name="strSql">操作的sql语句</param>
        /// <returns>返回-1表示失败，否则返回结果首行首列的整数值</returns>
        int ExecScale(string strSql);

        /// <summary>
        /// 执行查询数据
        /// </summary>
        /// <param name="strSql">操作的sql语句</param>
        /// <returns>返回空，则查询失败；返回对象，则成功</returns>
        IDataReader ExecQuery(string strSql);
    }
}
