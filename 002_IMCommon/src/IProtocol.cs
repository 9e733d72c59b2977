namespace IM.Common
{
    /// <summary>
    /// Shared contract for a packet: its protocol number and its byte form.
    /// </summary>
    public interface IProtocol
    {
        /// <summary>
        /// 协议Id
        /// </summary>
        ushort ProtocolId { get;}

        /// <summary>
        /// 生成缓冲区
        /// </summary>
        byte[] ToBytes();

        /// <summary>
        /// 从缓冲区恢复
        /// </summary>
        /// <param name="buffer"></param>
        void FromBytes(byte[] buffer);
    }
}
