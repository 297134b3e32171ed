// Stand-in of the NativeWebSocket Unity package: the close code handed to OnClose (the RFC 6455 status, or Abnormal).
namespace NativeWebSocket
{
    public enum WebSocketCloseCode
    {
        Abnormal = 1006
    }
}
