/*
 * Contract between a receiving layer and a logic handler: raw client bytes and package lengths go
 * in, and replies return through a registered sink.
 */
namespace IM.Common
{
    //外部逻辑处理对象，
    public interface IHanleServer
    {
        int OnReceiveFromClient(byte[] bData, int nBeginIndex, uint nDataLen);

        uint GetPackageLen(byte[] szData, int nOffset, uint nLen);

        void SetHandleSink(IHanleSink iSink);
    }

    //逻辑层回调接口
    public interface IHanleSink
    {
        int OnSendToClient(byte[] bData, int nDataLen, ref NetHeader header);
    }
}
