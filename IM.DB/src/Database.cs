/*
 * Provides one shared IDatabase that talks to a local MySQL server. DatabaseMgr.GetInstance
 * creates a MySqlDatabase on its first call and returns that same object afterwards. Callers must
 * call Initialize before ExecScale or ExecQuery, because both run their commands on the connection
 * that Initialize opens. Failures come back as -1 or null rather than as exceptions.
 */
using System;
using MySQLDriverCS;
using System.Data;

namespace IM.DB
{
    public class DatabaseMgr
    {
        /// <summary>
        /// Stays null until the first GetInstance call, then holds the one instance handed to every
        /// later caller.
        /// </summary>
        private static IDatabase m_database;

        private DatabaseMgr()
        {
            m_database = new MySqlDatabase();
        }

        public static IDatabase GetInstance()
        {
            if (m_database == null)
            {
                m_database = new MySqlDatabase();
            }
            return m_database;
        }
    }

    internal class MySqlDatabase : IDatabase
    {
        MySQLConnection m_mySqlConnection = null;

        /// <summary>
        /// Built when each instance is created, from a fixed host, database, user and port.
        /// </summary>
        string strConn = new MySQLConnectionString(
            "127.0.0.1",		// MySQL服务器的IP地址
            "mysql",			// 子数据库的名字
            "root",				// 登陆数据库的用户名
            "<password>",		// 登陆数据库用户密码
            3306				// 数据库使用的端口
            ).AsString;

        public MySqlDatabase()
        {

        }

        /// <summary>
        /// If Initialize was never called, the field is null and Close throws; the empty catch
        /// keeps that from escaping the finalizer.
        /// </summary>
        ~MySqlDatabase()
        {
            try
            {
                m_mySqlConnection.Close();
            }
            catch (Exception)
            {

            }
        }

        /**
         * 初始化接口
         * 错误返回：-1
         * 正确返回：0
         */
        public int Initialize()
        {
            int iRet = 0;
            try
            {
                // Each Initialize call replaces the field with a newly opened connection.
                m_mySqlConnection = new MySQLConnection(strConn);
                m_mySqlConnection.Open();

                // 设置简体中文编码
                MySQLCommand sc = new MySQLCommand("set names utf8", m_mySqlConnection);
                sc.ExecuteNonQuery();
            }
            catch (Exception)
            {
                // Any failure, whether in opening or in the set names command, gives -1.
                iRet = -1;
            }
            return iRet;
        }

        /**
         * 执行插入、修改、删除数据
         * 错误返回：-1
         * 正确返回：结果首行首列的整数值
         */
        public int ExecScale(string strSql)
        {
            int iRet = 0;
            MySQLCommand com = new MySQLCommand(strSql, m_mySqlConnection);
            try
            {
                // A statement that returns no rows, such as an insert, converts to 0, so 0 does not
                // prove a row was affected; a real value of -1 cannot be told apart from failure.
                iRet = Convert.ToInt32(com.ExecuteScalar());
            }
            catch (Exception)
            {
                // Also reached when the connection was never opened or the SQL fails.
                iRet = -1;
            }
            return iRet;
        }

        /**
         * 执行查询数据
         * 错误返回：null
         * 正确返回：IDataReader
         */
        public IDataReader ExecQuery(string strSql)
        {
            IDataReader ir = null;
            try
            {
                MySQLCommand com = new MySQLCommand(strSql, m_mySqlConnection);
                // The reader still depends on the shared connection, and the caller reads and
                // disposes it.
                ir = com.ExecuteReader();
            }
            catch (Exception)
            {
                // Every failure becomes null, so callers must check before reading.
                ir = null;
            }
            return ir;
        }
    }
}
