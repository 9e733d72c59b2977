/*
 * Abstract base that turns a message's Load and Save into byte-array conversion and supplies
 * fixed-width, zero-padded UTF-8 string fields. Unlike IMProtocolHead.ToBytes, this version
 * patches no length field; ToArray returns just the bytes written.
 */
using System;
using System.Text;
using System.IO;

namespace IM.Common
{
    public abstract class IMSerial : ISerial
    {
        #region ISerial 成员

        public abstract void Load(ref BinaryReader reader);

        public abstract void Save(ref BinaryWriter writer);

        #endregion

        public byte[] ToBytes()
        {
            MemoryStream mem = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(mem);
            Save(ref writer);
            writer.Close();
            return mem.ToArray();
        }

        public void FromBytes(byte[] buffer)
        {
            MemoryStream mem = new MemoryStream(buffer);
            BinaryReader reader = new BinaryReader(mem);
            Load(ref reader);
            reader.Close();
        }

        static public void WriteString(ref BinaryWriter writer, ref string str, int nCount)
        {
            byte[] bTemp = System.Text.Encoding.UTF8.GetBytes(str);
            byte[] bTemp2;
            // Too-long text is cut to nCount bytes with the last one forced to zero, e.g. a
            // 40-byte account in a 32-byte field keeps 31 bytes; nCount must be positive.
            if (bTemp.Length >= nCount)
            {
                bTemp[nCount - 1] = 0;
                writer.Write(bTemp, 0, nCount);
            }
            else
            {
                // Shorter text is padded with zeros to exactly nCount bytes, e.g. "abc" in 32
                // writes 3 bytes then 29 zeros; empty text writes only the padding.
                bTemp2 = new byte[nCount - bTemp.Length];
                if (bTemp.Length > 0)
                    writer.Write(bTemp);
                else
                    bTemp2[0] = 0;
                writer.Write(bTemp2);
            }
        }

        static public string ReadString(ref BinaryReader reader, int nCount)
        {
            // All nCount bytes are consumed even when the text ends early, keeping later fields
            // aligned; decoding stops at the first zero.
            byte[] bTemp = reader.ReadBytes(nCount);
            int i = 0;
            while (i < bTemp.Length && bTemp[i] != 0)
            {
                ++i;
            }
            Array.Resize<byte>(ref bTemp, i);
            return System.Text.Encoding.UTF8.GetString(bTemp);
        }
    }
}
