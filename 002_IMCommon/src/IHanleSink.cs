/*
 * Callback contract that sends a byte buffer and its NetHeader to a client.
 */
namespace IM.Common
{
    public interface IHanleSink
    {
        int OnSendToClient(byte[] bData, int nDataLen, ref NetHeader header);
    }
}
