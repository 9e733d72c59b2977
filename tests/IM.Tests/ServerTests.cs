/*
 * End-to-end tests that run the real server against the database and talk to it over TCP as a
 * client would. Each test inserts its accounts through ServerProcess.AddAccount before starting
 * the server. It then sends login packets, whole, split or batched, and checks the decoded replies
 * or the server's printed lines. Other tests check that the server still answers after a client
 * resets its connection, floods it, or closes its standard input.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using IM.Common;
using Xunit;

namespace IM.Tests
{
    public class ServerTests
    {
        [Fact]
        public void LoginIsVerifiedAgainstTheDatabase()
        {
            string strAccount = ServerProcess.AddAccount("secret", true);
            string strNoDetail = ServerProcess.AddAccount("secret", false);
            using (ServerProcess server = new ServerProcess())
            using (TcpClient client = ServerProcess.Connect())
            {
                client.GetStream().Write(ServerProcess.LoginPacket(strAccount, "secret"));
                s2c_account_verify_result result = ServerProcess.ReadResult(client);
                // Every detail field must come back exactly as AddAccount wrote it.
                Assert.Equal((int)IMResult.im_success, result.nVerifyResult);
                Assert.Equal(strAccount, result.szAccount);
                Assert.Equal("pet " + strAccount, result.szPetName);
                Assert.Equal(7, result.nGrade);
                Assert.Equal("127.0.0.1", result.szLastLoginIP);
                Assert.Equal("motto of " + strAccount, result.szMotto);
                Assert.Equal(new object[] { 1, 1990, 5, 6, 36 }, new object[] { (int)result.bSex, result.nYear, (int)result.bMonth, (int)result.bDay, (int)result.bAge });
                Assert.Equal(new[] { "X", "Leo", "AB", "China", "Sichuan", "Chengdu" },
                    new[] { result.szXiaoSheng, result.szStar, result.szBlood, result.szCountry, result.szProvince, result.szCity });

                // A failed login after a successful one carries none of the other account's details.
                client.GetStream().Write(ServerProcess.LoginPacket(strAccount, "wrong"));
                result = ServerProcess.ReadResult(client);
                Assert.Equal((int)IMResult.err_im_account_or_pwd, result.nVerifyResult);
                Assert.Equal("", result.szPetName);
                Assert.Equal("", result.szCity);

                // Another login with details, followed by one for an account without them, checks
                // that a success also clears what the earlier success filled in.
                client.GetStream().Write(ServerProcess.LoginPacket(strAccount, "secret"));
                ServerProcess.ReadResult(client);
                client.GetStream().Write(ServerProcess.LoginPacket(strNoDetail, "secret"));
                result = ServerProcess.ReadResult(client);
                Assert.Equal((int)IMResult.im_success, result.nVerifyResult);
                Assert.Equal("", result.szMotto);
            }
        }

        [Fact]
        public void PacketsAreFramedAcrossAndWithinReceives()
        {
            string strAccount = ServerProcess.AddAccount("secret", false);
            byte[] byLogin = ServerProcess.LoginPacket(strAccount, "secret");
            c2s_account_verify unknown = new c2s_account_verify();
            // A login packet relabelled with protocol id 99, which the server does not handle.
            unknown.ProtocolId = 99;
            using (ServerProcess server = new ServerProcess())
            using (TcpClient client = ServerProcess.Connect())
            {
                NetworkStream stream = client.GetStream();
                // One packet in two sends is answered once it is whole.
                stream.Write(byLogin, 0, 50);
                // The pause lets the first 50 bytes arrive alone, so the server holds a partial
                // packet until the rest comes.
                Thread.Sleep(300);
                stream.Write(byLogin, 50, byLogin.Length - 50);
                Assert.Equal(strAccount, ServerProcess.ReadResult(client).szAccount);

                // An unknown protocol gets no reply; two packets in one send get two.
                byte[] byBatch = new byte[byLogin.Length * 2];
                Array.Copy(byLogin, byBatch, byLogin.Length);
                Array.Copy(byLogin, 0, byBatch, byLogin.Length, byLogin.Length);
                // Sent just before the batch, so a reply to it would be read in place of the first
                // success below.
                stream.Write(unknown.ToBytes());
                stream.Write(byBatch);
                Assert.Equal((int)IMResult.im_success, ServerProcess.ReadResult(client).nVerifyResult);
                Assert.Equal((int)IMResult.im_success, ServerProcess.ReadResult(client).nVerifyResult);

                // A whole packet and the start of the next in one send, then the rest.
                stream.Write(byBatch, 0, byLogin.Length + 50);
                // The pause makes the server keep the first 50 bytes of the second packet after
                // answering the first.
                Thread.Sleep(300);
                stream.Write(byBatch, byLogin.Length + 50, byLogin.Length - 50);
                Assert.Equal((int)IMResult.im_success, ServerProcess.ReadResult(client).nVerifyResult);
                Assert.Equal((int)IMResult.im_success, ServerProcess.ReadResult(client).nVerifyResult);
                // The server must also have logged the unknown packet.
                server.WaitForLine("unsuport protocol");
            }
        }

        [Fact]
        public void ClientsThatLeaveOrFloodDoNotStopTheServer()
        {
            string strAccount = ServerProcess.AddAccount("secret", false);
            using (ServerProcess server = new ServerProcess())
            {
                // The reply finds its client gone and its slot free.
                using (TcpClient gone = ServerProcess.Connect())
                {
                    // Linger on with a zero timeout makes the close reset the connection at once,
                    // so it is gone before the reply is written.
                    gone.LingerState = new LingerOption(true, 0);
                    gone.GetStream().Write(ServerProcess.LoginPacket(strAccount, "secret"));
                }
                // Gives the server time to see the reset before the next client connects.
                Thread.Sleep(500);
                using (TcpClient client = ServerProcess.Connect())
                {
                    client.GetStream().Write(ServerProcess.LoginPacket(strAccount, "secret"));
                    Assert.Equal((int)IMResult.im_success, ServerProcess.ReadResult(client).nVerifyResult);
                }

                // Small packets of an unknown protocol, sent faster than they are read, so that
                // receives keep completing at once.
                byte[] byFlood = new byte[1000000];
                // Each 100-byte packet starts with its length, 100, followed by protocol 99 in two
                // bytes; the rest stays zero.
                for (int i = 0; i < byFlood.Length; i += 100)
                {
                    BitConverter.GetBytes(100).CopyTo(byFlood, i);
                    BitConverter.GetBytes((ushort)99).CopyTo(byFlood, i + 4);
                }
                using (TcpClient flood = ServerProcess.Connect())
                {
                    // 1500 writes of 10,000 packets each send 15 million packets, about 1.5 GB.
                    for (int i = 0; i < 1500; i++)
                        flood.GetStream().Write(byFlood);
                }
                // The server printing its statistics after the flood shows it kept running.
                server.Type("2");
                server.WaitForLine("clients connected:");
            }
        }

        [Fact]
        public void TypedCommandsRunTheMenu()
        {
            using (ServerProcess server = new ServerProcess())
            using (TcpClient client = ServerProcess.Connect())
            {
                // Gives the server time to accept, so the count below reads 1.
                Thread.Sleep(300);
                server.Type("2");
                server.WaitForLine("clients connected: 1, connections accepted: 1");
                server.Type("1");
                server.WaitForLine("reload config succeeded");
                server.Type("help");
                // help reprints the menu, so the stop line must now have appeared twice.
                server.WaitForLine("3. stop server", 2);
                server.Type("3");
                // Typing 3 must end the process within 10 seconds.
                Assert.True(server.Process.WaitForExit(10000));
            }
        }

        [Fact]
        public void ServerKeepsServingWhenInputEnds()
        {
            string strAccount = ServerProcess.AddAccount("secret", false);
            using (ServerProcess server = new ServerProcess())
            {
                // Closing standard input gives the server's menu end of input while clients are
                // still served.
                server.Process.StandardInput.Close();
                Thread.Sleep(500);
                using (TcpClient client = ServerProcess.Connect())
                {
                    client.GetStream().Write(ServerProcess.LoginPacket(strAccount, "secret"));
                    Assert.Equal((int)IMResult.im_success, ServerProcess.ReadResult(client).nVerifyResult);
                }
            }
        }
    }
}
