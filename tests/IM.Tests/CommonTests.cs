/*
 * Unit tests for three parts of the shared library that need no server. The first writes a
 * NetHeader into a byte array at an offset and reads it back. The second queues length-prefixed
 * packs in a RingBuffer. The third checks the fixed-length string fields of the login request
 * packet. Each test builds its inputs in memory and checks exact return codes and byte counts, so
 * a change to a field size or an error code in that library shows up here first.
 */
using System;
using IM.Common;
using Xunit;

namespace IM.Tests
{
    public class CommonTests
    {
        [Fact]
        public void NetHeaderRoundTripKeepsEveryField()
        {
            NetHeader header = new NetHeader();
            header.m_nSocketIndex = 42;
            header.m_createTime = DateTime.Now.ToFileTime();
            header.m_uSocketCount = 7;
            // A count above 32 bits, so a field written or read with fewer than 64 bits drops bit
            // 32 and the comparison fails.
            header.m_nRecvPackCount = (1UL << 32) + 5;
            // Three spare bytes in front catch a ToBytes or FromBytes that ignores its offset, and
            // the array is exactly long enough for a header at offset 3.
            byte[] szBuffer = new byte[NetHeader.SIZE + 3];
            header.ToBytes(szBuffer, 3);

            NetHeader read = new NetHeader();
            read.FromBytes(szBuffer, 3);
            Assert.Equal(header, read);
        }

        [Fact]
        public void RingBufferReturnsPacksThatWrapPastTheEnd()
        {
            RingBuffer ringBuffer = new RingBuffer(64);
            byte[] szOut = new byte[64];
            // Each round moves one 30-byte pack, 34 bytes with its 4-byte length, so five rounds
            // push 170 bytes through 64 and later packs must cross the end of storage.
            for (int nRound = 0; nRound < 5; nRound++)
            {
                byte[] szPack = new byte[30];
                for (int i = 0; i < szPack.Length; i++)
                    szPack[i] = (byte)(nRound * 30 + i);
                Assert.Equal(0, ringBuffer.AppendOnePack(szPack, szPack.Length));
                // nLen goes in as the room in szOut and comes back as the pack's length.
                int nLen = szOut.Length;
                Assert.Equal(0, ringBuffer.GetOnePack(szOut, ref nLen));
                Assert.Equal(szPack, szOut[..nLen]);
            }
            Assert.True(ringBuffer.IsEmpty());
        }

        [Fact]
        public void RingBufferRefusesWhatItCannotHold()
        {
            RingBuffer ringBuffer = new RingBuffer(64);
            byte[] szOut = new byte[64];
            int nLen = szOut.Length;
            Assert.Equal(-1, ringBuffer.GetOnePack(szOut, ref nLen));
            Assert.Equal(-3, ringBuffer.AppendOnePack(null, 10));
            // 64 bytes less 8 kept free less a 4-byte length leave room for 52.
            Assert.Equal(-1, ringBuffer.AppendOnePack(new byte[53], 53));
            Assert.Equal(0, ringBuffer.AppendOnePack(new byte[52], 52));

            // A pack larger than the caller's array stays for a retry.
            nLen = 10;
            Assert.Equal(-4, ringBuffer.GetOnePack(szOut, ref nLen));
            // Reset, since the refused call may have changed nLen.
            nLen = szOut.Length;
            Assert.Equal(0, ringBuffer.GetOnePack(szOut, ref nLen));
            Assert.Equal(52, nLen);
        }

        [Fact]
        public void FixedStringFieldsAreCutAndPadded()
        {
            c2s_account_verify verify = new c2s_account_verify();
            verify.szAccount = new string('a', 40);
            byte[] byPacket = verify.ToBytes();
            // The fields are fixed in size, so the packet is 105 bytes whatever the strings hold,
            // and its first four bytes carry that total.
            Assert.Equal(105, byPacket.Length);
            Assert.Equal(105u, BitConverter.ToUInt32(byPacket, 0));

            c2s_account_verify read = new c2s_account_verify();
            read.FromBytes(byPacket);
            Assert.Equal(new string('a', 31), read.szAccount);
            Assert.Equal("", read.szPassword);
            Assert.Equal((byte)IMAccountStatus.im_status_online, read.uAccountStatus);
        }
    }
}
