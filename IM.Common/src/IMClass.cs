/*
 * Binary encoding for protocol messages. Subclasses override Load and Save to read or write their
 * fields in a fixed order, and ToBytes and FromBytes wrap those calls around memory streams.
 * IMProtocolHead writes an 8-byte header of length, protocol id and version, so derived Save and
 * Load must call the base first to keep that header at the front. c2s_account_verify appends
 * fixed-width UTF-8 string fields through the IMSerial helpers. NetHeader is separate and packs
 * socket bookkeeping into a fixed 25-byte layout with BitConverter.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;

namespace IM.Common
{
    public interface ISerial
    {
        void Load(ref BinaryReader reader);
        void Save(ref BinaryWriter writer);
    }

    public interface IProtocol
    {
        UInt16 ProtocolId { get; }
        byte[] ToBytes();
        void FromBytes(byte[] buffer);
    }

    public abstract class IMSerial : ISerial
    {
        #region ISerial Members
        public abstract void Load(ref BinaryReader reader);
        public abstract void Save(ref BinaryWriter writer);
        #endregion

        public byte[] ToBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new System.IO.BinaryWriter(ms);
            Save(ref writer);

            writer.Close();
            // ToArray copies only the written data, where GetBuffer can return spare capacity.
            return ms.ToArray();
        }

        public void FromBytes(byte[] buffer)
        {
            BinaryReader reader = new System.IO.BinaryReader(new MemoryStream(buffer));
            Load(ref reader);

            reader.Close();
        }

        /// <summary>
        /// Writes exactly nCount bytes whatever the string length, so later fields keep fixed
        /// offsets; nCount must be at least 1. Longer or equal UTF-8 text is cut to nCount bytes
        /// with the last byte forced to 0, and shorter text is followed by zero padding, e.g. "abc"
        /// with nCount 32 gives 3 text bytes and 29 zeros.
        /// </summary>
        public static void WriteString(ref BinaryWriter writer, ref string str, int nCount)
        {
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(str);
            byte[] temp;

            if (buffer.Length >= nCount)
            {
                buffer[nCount - 1] = 0;
                writer.Write(buffer, 0, nCount);
            }
            else
            {
                temp = new byte[nCount - buffer.Length];

                if (buffer.Length > 0)
                    writer.Write(buffer);
                else
                    temp[0] = 0;

                writer.Write(temp);
            }
        }

        /// <summary>
        /// Consumes nCount bytes, or fewer at stream end, then decodes only up to the first zero
        /// byte, e.g. a 32-byte field holding "abc" and padding yields "abc" while the reader still
        /// advances 32 bytes.
        /// </summary>
        public static string ReadString(ref BinaryReader reader, int nCount)
        {
            byte[] buffer = reader.ReadBytes(nCount);

            int i = 0;
            while (i < buffer.Length && buffer[i] != 0)
            {
                i++;
            }
            Array.Resize(ref buffer, i);

            return System.Text.Encoding.UTF8.GetString(buffer);
        }
    }

    /// <summary>
    /// Fields are laid out in wire order: 4-byte length, 2-byte protocol id, 2-byte version, 8
    /// bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class IMProtocolHead : IProtocol, ISerial
    {
        public UInt32 uDataLength;
        private UInt16 wProtocol;
        public UInt16 wVersion;

        public IMProtocolHead()
        {
            wProtocol = 0;
            wVersion = (ushort)IMProtocolDef.im_version;
        }

        #region IProtocol Members

        public virtual UInt16 ProtocolId
        {
            get { return wProtocol; }
            set { wProtocol = value; }
        }

        #endregion

        #region ISerial Members

        public virtual void Load(ref BinaryReader reader)
        {
            uDataLength = reader.ReadUInt32();
            wProtocol = reader.ReadUInt16();
            wVersion = reader.ReadUInt16();
        }

        public virtual void Save(ref BinaryWriter writer)
        {
            writer.Write(uDataLength);
            writer.Write(wProtocol);
            writer.Write(wVersion);
        }

        #endregion

        #region IProtocol Members

        /// <summary>
        /// Save first writes the current uDataLength as a placeholder; the total stream length,
        /// header included, is then written back over offset 0. For c2s_account_verify that is 8 +
        /// 32 + 64 + 1 = 105.
        /// </summary>
        public virtual byte[] ToBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new System.IO.BinaryWriter(ms);
            Save(ref writer);
            uDataLength = (UInt32)ms.Length;
            //重置写入大小
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write(uDataLength);

            // GetBuffer returns the whole backing array, which can be longer than the data, so it
            // is trimmed to the stream length.
            byte[] buffer = ms.GetBuffer();
            System.Array.Resize<byte>(ref buffer, (int)ms.Length);

            writer.Close();
            ms.Close();
            return buffer;
        }

        /// <summary>
        /// uDataLength is taken from the buffer as read and is not compared with the buffer size.
        /// </summary>
        public virtual void FromBytes(byte[] buffer)
        {
            BinaryReader reader = new System.IO.BinaryReader(new MemoryStream(buffer));
            Load(ref reader);

            reader.Close();
        }

        #endregion
    }

    #region Struct

    /// <summary>
    /// Backed by a byte so it fits the single flag byte NetHeader writes; values start at 101.
    /// </summary>
    public enum InnerFlag : byte
    {
        INNERFLAG_NONE = 101,
        INNERFLAG_CLEAR_CLIENT = 102,                //清理客户端，逻辑因协议缘故请求断开
        INNERFLAG_LOGIC_REQUEST_CLOSE_SOCKET = 103,  //逻辑请求网关断开
        INNERFLAG_NOTIFY_SOCKET_CLOSE = 104,                 //投递原子到服务端，对方的连接断开了，
    }

    [StructLayout(LayoutKind.Sequential, Pack = 0, CharSet = CharSet.Ansi)]
    public struct NetHeader
    {
        /// <summary>
        /// The encoded byte count used by ToBytes and FromBytes: 4 + 8 + 4 + 1 + 8 = 25, with no
        /// padding between fields.
        /// </summary>
        public static readonly int SIZE = sizeof(int) + sizeof(Int64) + sizeof(uint) + 1 + sizeof(UInt64);

        public int m_nSocketIndex;
        public Int64 m_createTime;
        public uint m_uSocketCount;  //socket次数
        private InnerFlag m_nInnerFlag;//InnerFlag
        public UInt64 m_nRecvPackCount;//收到的包次数

        /// <summary>
        /// Writes fields in declaration order from nOffset, so szBuffer needs at least SIZE bytes
        /// from there; BitConverter uses the machine byte order, so both ends must share it.
        /// </summary>
        public void ToBytes(byte[] szBuffer, int nOffset)
        {
            byte[] szField = BitConverter.GetBytes(m_nSocketIndex);
            for (int i = 0; i < szField.Length; i++)
            {
                szBuffer[i + nOffset] = szField[i];
            }
            nOffset += szField.Length;

            szField = BitConverter.GetBytes(m_createTime);
            for (int i = 0; i < szField.Length; i++)
            {
                szBuffer[i + nOffset] = szField[i];
            }
            nOffset += szField.Length;

            szField = BitConverter.GetBytes(m_uSocketCount);
            for (int i = 0; i < szField.Length; i++)
            {
                szBuffer[i + nOffset] = szField[i];
            }
            nOffset += szField.Length;

            szBuffer[nOffset] = (byte)m_nInnerFlag;
            nOffset += sizeof(byte);

            szField = BitConverter.GetBytes(m_nRecvPackCount);
            for (int i = 0; i < szField.Length; i++)
            {
                szBuffer[i + nOffset] = szField[i];
            }
        }

        /// <summary>
        /// Reads the fields back at the same offsets ToBytes used: 0, 4, 12, 16 and 17 past
        /// nOffset.
        /// </summary>
        public void FromBytes(byte[] szBuffer, int nOffset)
        {
            m_nSocketIndex = BitConverter.ToInt32(szBuffer, nOffset);
            nOffset += sizeof(int);

            m_createTime = BitConverter.ToInt64(szBuffer, nOffset);
            nOffset += sizeof(Int64);

            m_uSocketCount = BitConverter.ToUInt32(szBuffer, nOffset);
            nOffset += sizeof(uint);

            // The byte is cast to InnerFlag without a range check, so any value 0 to 255 can come
            // out.
            m_nInnerFlag = (InnerFlag)szBuffer[nOffset];
            nOffset += sizeof(byte);

            m_nRecvPackCount = BitConverter.ToUInt64(szBuffer, nOffset);
        }
    }
    #endregion

    #region Protocol
    /// <summary>
    /// Adds a 32-byte account field, a 64-byte password field and one status byte after the 8-byte
    /// header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 0, CharSet = CharSet.Ansi)]
    public class c2s_account_verify : IMProtocolHead
    {
        public Byte uAccountStatus;
        public string szAccount;
        public string szPassword;

        public c2s_account_verify()
        {
            uAccountStatus = (byte)IMAccountStatus.im_status_online;
            szPassword = string.Empty;
            szAccount = string.Empty;
            // Sets the id to 11, the value in IMProtocolDef.
            this.ProtocolId = (ushort)IMProtocolDef.im_c2s_account_verify;
        }

        #region IMProtocolHead Members

        public override void Load(ref BinaryReader reader)
        {
            // The header is read first because it comes before these fields on the wire.
            base.Load(ref reader);

            szAccount = IMSerial.ReadString(ref reader, 32);
            szPassword = IMSerial.ReadString(ref reader, 64);
            uAccountStatus = reader.ReadByte();
        }

        public override void Save(ref BinaryWriter writer)
        {
            base.Save(ref writer);

            IMSerial.WriteString(ref writer, ref szAccount, 32);
            IMSerial.WriteString(ref writer, ref szPassword, 64);
            writer.Write(uAccountStatus);
        }

        #endregion
    }
    #endregion
}
