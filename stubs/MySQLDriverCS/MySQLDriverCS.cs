// Stand-in for the MySQLDriverCS driver, which no package registry serves. It holds only the
// members that IM.DB calls and hands the real work on to the MySqlConnector package.
using System.Data;
using MySqlConnector;

namespace MySQLDriverCS
{
    public class MySQLConnectionString
    {
        private readonly string m_strConn;

        public MySQLConnectionString(string strServer, string strDatabase, string strUser, string strPassword, int nPort)
        {
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
            builder.Server = strServer;
            builder.Database = strDatabase;
            builder.UserID = strUser;
            builder.Password = strPassword;
            builder.Port = (uint)nPort;
            m_strConn = builder.ConnectionString;
        }

        public string AsString
        {
            get { return m_strConn; }
        }
    }

    public class MySQLConnection
    {
        internal readonly MySqlConnection m_connection;

        public MySQLConnection(string strConn)
        {
            m_connection = new MySqlConnection(strConn);
        }

        public void Open()
        {
            m_connection.Open();
        }

        public void Close()
        {
            m_connection.Close();
        }
    }

    public class MySQLCommand
    {
        private readonly MySqlCommand m_command;

        // A command may be made before any connection is open; it then fails when it is executed.
        public MySQLCommand(string strSql, MySQLConnection connection)
        {
            m_command = new MySqlCommand(strSql, connection == null ? null : connection.m_connection);
        }

        public int ExecuteNonQuery()
        {
            return m_command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return m_command.ExecuteScalar();
        }

        public IDataReader ExecuteReader()
        {
            return m_command.ExecuteReader();
        }
    }
}
