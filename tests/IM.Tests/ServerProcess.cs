/*
 * Helpers shared by the server tests. ServerProcess starts the built IM executable, collects its
 * output lines and types commands into it. Its static members open sockets on port 10002, build
 * and read login packets, and insert accounts straight into the database. Test parallelization is
 * turned off because every test uses the same port and database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using IM.Common;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IM.Tests
{
    /// <summary>
    /// The built server started as a child process, as a user starts it, with its standard input
    /// and output redirected.
    /// </summary>
    sealed class ServerProcess : IDisposable
    {
        public const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=mysql;User ID=root;Password=<password>";

        private readonly Process m_process;
        private readonly List<string> m_lines = new List<string>();

        public ServerProcess()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "IM"));
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            m_process = new Process();
            m_process.StartInfo = startInfo;
            // Output arrives on another thread, so the list is locked here and in CountLines, and
            // the null that ends the stream is skipped.
            m_process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (m_lines) m_lines.Add(e.Data); };
            m_process.Start();
            m_process.BeginOutputReadLine();
            // The constructor returns only after the menu's stop line is printed, or fails after
            // WaitForLine's 20 seconds.
            WaitForLine("3. stop server");
        }

        public Process Process
        {
            get { return m_process; }
        }

        public void Type(string strLine)
        {
            m_process.StandardInput.WriteLine(strLine);
            m_process.StandardInput.Flush();
        }

        public int CountLines(string strText)
        {
            // Every line containing the text counts, so WaitForLine with nCount 2 waits for a
            // second printing.
            lock (m_lines)
                return m_lines.FindAll(line => line.Contains(strText)).Count;
        }

        public void WaitForLine(string strText, int nCount = 1)
        {
            DateTime deadline = DateTime.Now.AddSeconds(20);
            while (CountLines(strText) < nCount)
            {
                Assert.True(DateTime.Now < deadline, "no line \"" + strText + "\"");
                Thread.Sleep(50);
            }
        }

        public static TcpClient Connect()
        {
            TcpClient client = new TcpClient();
            client.Connect("127.0.0.1", 10002);
            // A reply that never comes makes ReadResult's read fail after 10 seconds instead of
            // blocking the run.
            client.ReceiveTimeout = 10000;
            return client;
        }

        public static byte[] LoginPacket(string strAccount, string strPassword)
        {
            c2s_account_verify verify = new c2s_account_verify();
            verify.szAccount = strAccount;
            verify.szPassword = strPassword;
            return verify.ToBytes();
        }

        public static s2c_account_verify_result ReadResult(TcpClient client)
        {
            // The length comes from an empty result's encoding, so every reply is read as that one
            // fixed size.
            byte[] buffer = new byte[new s2c_account_verify_result().ToBytes().Length];
            client.GetStream().ReadExactly(buffer, 0, buffer.Length);
            s2c_account_verify_result result = new s2c_account_verify_result();
            result.FromBytes(buffer);
            return result;
        }

        /// <summary>
        /// Adds an account of a new name, with a detail row when bDetail is set, and returns the name.
        /// </summary>
        public static string AddAccount(string strPassword, bool bDetail)
        {
            // "test" plus 20 hex digits of a new GUID gives a fresh 24-character name, within the
            // 31 characters the account field keeps.
            string strAccount = "test" + Guid.NewGuid().ToString("N").Substring(0, 20);
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                MySqlCommand command = new MySqlCommand("insert into account_info (account, pwd) values (@account, @pwd)", connection);
                command.Parameters.AddWithValue("@account", strAccount);
                command.Parameters.AddWithValue("@pwd", strPassword);
                command.ExecuteNonQuery();
                long nAccountId = command.LastInsertedId;
                if (bDetail)
                {
                    // Values go by column position, and grade 7, the numbers 1, 1990, 5, 6, 36 and
                    // the six text values are those LoginIsVerifiedAgainstTheDatabase expects
                    // back.
                    command = new MySqlCommand("insert into account_detail values (@id, @pet, 7, '127.0.0.1', @motto, 1, 1990, 5, 6, 36, 'X', 'Leo', 'AB', 'China', 'Sichuan', 'Chengdu')", connection);
                    command.Parameters.AddWithValue("@id", nAccountId);
                    command.Parameters.AddWithValue("@pet", "pet " + strAccount);
                    command.Parameters.AddWithValue("@motto", "motto of " + strAccount);
                    command.ExecuteNonQuery();
                }
            }
            return strAccount;
        }

        public void Dispose()
        {
            // Waiting after the kill lets the process fully end before the next test starts
            // another server on the same port.
            if (!m_process.HasExited)
            {
                m_process.Kill();
                m_process.WaitForExit();
            }
            m_process.Dispose();
        }
    }
}
