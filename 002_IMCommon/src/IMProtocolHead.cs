/*
 * Common header for every message: a 4-byte total length, a 2-byte protocol id and a 2-byte
 * version, read and written in that order. Derived messages override Load and Save, call the base
 * first, then append their own fields. ToBytes serializes the whole message and then patches the
 * length field, so callers need not set uDataLength before sending.
 */
using System;
using System.IO;

namespace IM.Common
{
    public class IMProtocolHead : IProtocol, ISerial
    {
        public uint uDataLength;//包长度
        ushort wProtocol;//协议号
        public ushort wVersion;//版本号

        public IMProtocolHead()
        {
            wProtocol = 0;
            wVersion = (ushort)IMProtocolDef.im_version;
        }

        #region IProtocol 成员

        virtual public ushort ProtocolId
        {
            get { return wProtocol; }
            set { wProtocol = value; }
        }

        #endregion

        #region ISerial 成员

        virtual public void Load(ref BinaryReader reader)
        {
            uDataLength = reader.ReadUInt32();
            wProtocol = reader.ReadUInt16();
            wVersion = reader.ReadUInt16();
        }

        virtual public void Save(ref BinaryWriter writer)
        {
            writer.Write(uDataLength);
            writer.Write(wProtocol);
            writer.Write(wVersion);
        }

        virtual public byte[] ToBytes()
        {
            MemoryStream mem = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(mem);
            Save(ref writer);

            //计算包总长度
            uDataLength = (uint)mem.Length;
            // Save wrote the old uDataLength first, so this overwrites those four bytes with the
            // real size, e.g. 105 for c2s_account_verify.
            writer.Seek(0, System.IO.SeekOrigin.Begin);
            writer.Write(uDataLength);

            // GetBuffer returns the stream's internal array, which may be longer than the data, so
            // it is trimmed to mem.Length.
            byte[] buffer = mem.GetBuffer();
            Array.Resize<byte>(ref buffer, (int)mem.Length);

            writer.Close();
            mem.Close();

            return buffer;
        }

        /// <summary>
        /// The buffer must hold at least the fields Load reads, or BinaryReader throws
        /// EndOfStreamException.
        /// </summary>
        virtual public void FromBytes(byte[] buffer)
        {
            MemoryStream mem = new MemoryStream(buffer);
            BinaryReader reader = new BinaryReader(mem);
            Load(ref reader);
            reader.Close();
        }

        #endregion
    }
}
