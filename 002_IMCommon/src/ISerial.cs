using System.IO;

namespace IM.Common
{
    /// <summary>
    /// Load must read the fields in the same order that Save writes them.
    /// </summary>
    public interface ISerial
    {
        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="reader"></param>
        void Load(ref BinaryReader reader);
        /// <summary>
        /// 序列化
        /// </summary>
        /// <param name="writer"></param>
        void Save(ref BinaryWriter writer);
    }
}
