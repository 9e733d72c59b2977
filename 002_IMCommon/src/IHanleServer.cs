/*
 * Contract for handling bytes received from a client, measuring a package's length and attaching
 * an IHanleSink.
 */
namespace IM.Common
{
    public interface IHanleServer
    {
        int OnReceiveFromClient(byte[] bData, int nBeginIndex, uint nDataLen, ref NetHeader header);
        uint GetPackageLen(byte[] szData, int nOffset, uint nLen);
        void SetHandleSink(IHanleSink iSink);
    }
}
