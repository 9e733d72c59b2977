/*
 * Fixed-size circular byte store for length-prefixed packets. AppendOnePack writes a 4-byte length
 * and then the payload at the end index, and GetOnePack reads that prefix at the begin index and
 * copies the payload out; both wrap with a modulo of the size. Begin equal to end means empty, and
 * appends keep at least DEFAULT_SPACE_SIZE bytes free so the end never catches up with the begin.
 * Each method copies the indices into locals and writes back a single index at the end: appends
 * move only the end, and reads move only the begin, except when a bad length resets both.
 */
using System;
using System.Text;

namespace IM.Common
{
    //内存环形缓冲
    public class RingBuffer
    {
        const int DEFAULT_BUF_SIZE = 1048576;
        const int DEFAULT_SPACE_SIZE = 8;

        //开始索引
        int m_nBeginIndex;
        //结束索引
        int m_nEndIndex;
        //buffer size
        int m_nSize;
        //数据内存块
        byte[] m_buffer;

        //构造，nBufSize环形buffer大小
        public RingBuffer(int nBufSize)
        {
            // A zero or negative size falls back to 1048576 bytes.
            if (nBufSize <= 0)
                nBufSize = DEFAULT_BUF_SIZE;

            m_nSize = nBufSize;
            m_buffer = new byte[m_nSize];

            m_nBeginIndex = 0;
            m_nEndIndex = 0;
        }

        //取出一个数据包
        public int GetOnePack(byte[] szData, ref int nBufSize)
        {
            int nBegin = m_nBeginIndex;
            int nEnd = m_nEndIndex;

            if (szData == null || nBufSize <= 0)
                return -3;

            if (nBegin == nEnd)//null
                return -1;

            byte[] arrLen = new byte[sizeof(int)];
            // The prefix itself can straddle the end of the array, so it is gathered one byte at a
            // time with wrapping.
            for (int i = 0; i < sizeof(int); i++)
                arrLen[i] = m_buffer[(nBegin + i) % m_nSize];
            int nDataLen = BitConverter.ToInt32(arrLen, 0);
            if (nDataLen <= 0 ||
                nDataLen >= m_nSize)
            {
                m_nBeginIndex = m_nEndIndex = 0;
                return -2;
            }

            if (nDataLen > nBufSize)
                return -4;

            nBufSize = nDataLen;
            nBegin = (nBegin + 4) % m_nSize;

            // A payload split by the wrap is copied in two parts: with size 16, begin 14 and
            // length 5, bytes 14 to 15 come first, then bytes 0 to 2.
            if (m_nSize - nBegin >= nBufSize)
            {
                Array.Copy(m_buffer, nBegin, szData, 0, nBufSize);
            }
            else //头尾偏移
            {
                Array.Copy(m_buffer, nBegin, szData, 0, m_nSize - nBegin);
                Array.Copy(m_buffer, 0, szData, m_nSize - nBegin, nBufSize - (m_nSize - nBegin));
            }
            nBegin = (nBegin + nBufSize) % m_nSize;

            m_nBeginIndex = nBegin;
            return 0;
        }

        //往缓冲添加一个数据
        public int AppendOnePack(byte[] szData, int nDataLen)
        {
            int nBegin = m_nBeginIndex;
            int nEnd = m_nEndIndex;

            if (szData == null || nDataLen <= 0)
                return -3;

            if (IsFull())
                return -1;

            int nSize = 0;
            // Free bytes, reduced by the reserve; with size 16, begin 4 and end 10 that is 16 - 6
            // - 8 = 2, too little for even the 4-byte prefix.
            if (nBegin > nEnd)
            {
                nSize = nBegin - nEnd;
            }
            else
            {
                nSize = m_nSize - (nEnd - nBegin);
            }

            nSize -= DEFAULT_SPACE_SIZE;

            if (nSize < nDataLen + sizeof(int))
            {
                return -1;
            }

            byte[] arrLen = BitConverter.GetBytes(nDataLen);

            for (int i = 0; i < sizeof(int); i++)
                m_buffer[(nEnd + i) % m_nSize] = arrLen[i];
            nEnd = (nEnd + sizeof(int)) % m_nSize;

            //头尾偏移
            if (nBegin <= nEnd)
            {
                if (m_nSize - nEnd >= nDataLen)
                {
                    Array.Copy(szData, 0, m_buffer, nEnd, nDataLen);
                }
                else
                {
                    Array.Copy(szData, 0, m_buffer, nEnd, m_nSize - nEnd);
                    Array.Copy(szData, m_nSize - nEnd, m_buffer, 0, nDataLen - (m_nSize - nEnd));
                }
            }
            else //正常偏移
            {
                Array.Copy(szData, 0, m_buffer, nEnd, nDataLen);
            }

            nEnd = (nEnd + nDataLen) % m_nSize;

            m_nEndIndex = nEnd;
            return 0;
        }

        //已使用数据量
        public int GetUsedLen(ref int nTotalSize)
        {
            int nBegin = m_nBeginIndex;
            int nEnd = m_nEndIndex;
            int nUsed = 0;

            if (nEnd >= nBegin)
                nUsed = nEnd - nBegin;
            else
                nUsed = m_nSize - (nBegin - nEnd);

            nTotalSize = m_nSize;
            return nUsed;
        }

        //是否为空
        public bool IsEmpty()
        {
            if (m_nBeginIndex == m_nEndIndex)
                return true;

            return false;
        }

        //是否已经满了
        bool IsFull()
        {
            int nBegin = m_nBeginIndex;
            int nEnd = m_nEndIndex;
            int nSize = 0;

            if (nEnd >= nBegin)
            {
                nSize = m_nSize - (nEnd - nBegin);
            }
            else
            {
                nSize = nBegin - nEnd;
            }

            nSize -= DEFAULT_SPACE_SIZE;
            if (nSize < 0)
                return true;

            return false;
        }
    }
}
