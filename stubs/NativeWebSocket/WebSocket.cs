// Stand-in of the NativeWebSocket Unity package: a client handing on to System.Net.WebSockets.ClientWebSocket. Its events are
// queued by the socket's own tasks and raised on the caller's (main) thread by DispatchMessageQueue, called once a frame.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NativeWebSocket
{
    public class WebSocket
    {
        readonly Uri m_Uri;
        readonly ClientWebSocket m_Socket = new ClientWebSocket();
        readonly ConcurrentQueue<Action> m_Events = new ConcurrentQueue<Action>();
        /// <summary>One send at a time, in call order; Close waits for the sends before it.</summary>
        readonly SemaphoreSlim m_Sending = new SemaphoreSlim(1, 1);

        public event Action OnOpen;
        public event Action<string> OnError;
        public event Action<WebSocketCloseCode> OnClose;
        public event Action<byte[]> OnMessage;

        public WebSocket(string url) { m_Uri = new Uri(url); }

        /// <summary>Opens the connection and starts receiving; a failure is reported through OnError and OnClose.</summary>
        public async Task Connect()
        {
            try { await m_Socket.ConnectAsync(m_Uri, CancellationToken.None); }
            catch (Exception e) when (e is WebSocketException || e is HttpRequestException)
            {
                Closed(e.Message);
                return;
            }
            m_Events.Enqueue(() => OnOpen?.Invoke());
            _ = Task.Run(Receive);
        }

        public async Task SendText(string message)
        {
            await m_Sending.WaitAsync();
            try { await m_Socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None); }
            finally { m_Sending.Release(); }
        }

        /// <summary>Starts the closing handshake; OnClose follows once the server has answered it.</summary>
        public async Task Close()
        {
            await m_Sending.WaitAsync();
            try
            {
                if (m_Socket.State == WebSocketState.Open)
                    await m_Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
            finally { m_Sending.Release(); }
        }

        /// <summary>Raises the queued OnOpen, OnMessage, OnError and OnClose on the calling thread.</summary>
        public void DispatchMessageQueue()
        {
            while (m_Events.TryDequeue(out Action raise)) raise();
        }

        async Task Receive()
        {
            var buffer = new byte[8192];
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult part = await m_Socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (part.MessageType == WebSocketMessageType.Close)
                    {
                        if (m_Socket.State == WebSocketState.CloseReceived)
                            await m_Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        m_Events.Enqueue(() => OnClose?.Invoke((WebSocketCloseCode)(int)(part.CloseStatus ?? WebSocketCloseStatus.Empty)));
                        return;
                    }
                    message.Write(buffer, 0, part.Count);
                    if (!part.EndOfMessage) continue;
                    byte[] data = message.ToArray();
                    message.SetLength(0);
                    m_Events.Enqueue(() => OnMessage?.Invoke(data));
                }
            }
            catch (WebSocketException e) { Closed(e.Message); }
        }

        void Closed(string error)
        {
            m_Events.Enqueue(() => OnError?.Invoke(error));
            m_Events.Enqueue(() => OnClose?.Invoke(WebSocketCloseCode.Abnormal));
        }
    }
}
