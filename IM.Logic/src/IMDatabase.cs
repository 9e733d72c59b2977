/*
 * Stores and checks IM account data through the database object returned by
 * DatabaseMgr.GetInstance(). Initialize must run first because it sets m_database, which both
 * queries use. VerifyAccount looks up the account id for an account name and password.
 * GetAccountDetail then copies that account's profile row into the verify-result message.
 */
using System;
using System.Text;
using System.Data;

using IM.Common;
using IM.DB;

namespace IM.Logic
{
    /// <summary>
    /// IM数据库管理
    /// </summary>
    class IMDatabase
    {
        /// <summary>
        /// Remains null until Initialize runs, so calling either query before Initialize throws a
        /// NullReferenceException.
        /// </summary>
        IDatabase m_database = null;

        /// <summary>
        /// IMDatabase构造函数
        /// </summary>
        public IMDatabase()
        {
        }
        /// <summary>
        /// 初始化函数
        /// </summary>
        /// <returns>初始化结果</returns>
        public int Initialize()
        {
            m_database = DatabaseMgr.GetInstance();
            // Passes the database's own initialization code straight back to the caller.
            return m_database.Initialize();
        }
        /// <summary>
        /// 获取账号详细信息
        /// </summary>
        /// <param name="verify_result">账号验证返回</param>
        /// <param name="account_id">账号编号</param>
        /// <returns>是否成功</returns>
        public bool GetAccountDetail(ref s2c_account_verify_result verify_result,int account_id)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            // account_id is an int, so it is appended as its decimal text between the quotes, for
            // example account_id = '42'.
            sqlBuilder.Append("select * from account_detail where account_id = '");
            sqlBuilder.Append(account_id);
            sqlBuilder.Append("'");

            IDataReader dataReader = m_database.ExecQuery(sqlBuilder.ToString());
            // A null reader means the query could not run, which is reported as failure. A query
            // that finds no rows still returns true.
            if (dataReader == null)
            {
                return false;
            }

            // Every row overwrites the same fields, so if more than one row matches, the last row
            // wins. If no row matches, verify_result keeps whatever values it already had.
            while (dataReader.Read())
            {
                // Columns are read by position, and column 0 is skipped. Any change to the
                // account_detail column order must be matched here.
                verify_result.szPetName = dataReader.GetString(1);
                verify_result.nGrade = dataReader.GetInt32(2);
                verify_result.szLastLoginIP = dataReader.GetString(3);
                verify_result.szMotto = dataReader.GetString(4);
                verify_result.bSex = dataReader.GetByte(5);
                verify_result.nYear = dataReader.GetInt32(6);
                verify_result.bMonth = dataReader.GetByte(7);
                verify_result.bDay = dataReader.GetByte(8);
                verify_result.bAge = dataReader.GetByte(9);
                verify_result.szXiaoSheng = dataReader.GetString(10);
                verify_result.szStar = dataReader.GetString(11);
                verify_result.szBlood = dataReader.GetString(12);
                verify_result.szCountry = dataReader.GetString(13);
                verify_result.szProvince = dataReader.GetString(14);
                verify_result.szCity = dataReader.GetString(15);
            }
            dataReader.Close();
                
            return true;
        }
        /// <summary>
        /// 账号验证
        /// </summary>
        /// <param name="strAccount">账号</param>
        /// <param name="strPwd">密码</param>
        /// <param name="account_id">账号编号</param>
        /// <returns>是否验证成功</returns>
        public bool VerifyAccount(string strAccount,string strPwd,ref int account_id)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Append("select account_id from account_info where account = '");
            // Both user inputs go through EscapeSql before being placed between quotes in the
            // statement.
            sqlBuilder.Append(EscapeSql(strAccount));
            sqlBuilder.Append("' and pwd = '");
            sqlBuilder.Append(EscapeSql(strPwd));
            sqlBuilder.Append("'");

            // account_id receives the scalar result even when verification fails, so callers may
            // see 0 or a negative value afterwards.
            account_id = m_database.ExecScale(sqlBuilder.ToString());
            // Only a positive id counts as a match; zero or any negative result is treated as
            // failure.
            if (account_id > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 转义SQL字符串
        /// </summary>
        /// <param name="strValue">原始值</param>
        /// <returns>转义后的值</returns>
        private static string EscapeSql(string strValue)
        {
            // A null input stays null rather than turning into an empty string.
            if (strValue == null)
            {
                return null;
            }
            // Each single quote is doubled, so O'Neil becomes O''Neil and stays inside the SQL
            // string literal.
            return strValue.Replace("'", "''");
        }
    }
}
