/*
 * Localhost TCP server that carries UTF-16 text between this app and the AR client process. Start
 * binds a listener, AcceptClient waits for the single client and prepares the stream and reader,
 * then Read and WriteAsync exchange text chunks. Connected stays false until AcceptClient
 * succeeds, and WriteAsync is a no-op until then. Dispose stops only the listener. Reset or
 * aborted connections are logged as warnings, other socket errors as errors.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using alroVel;
using log4net;

namespace EvriNia.AR
{
    public class ARIpcServer : IDisposable
    {
        private const int DefaultPort = 4540;
        
        private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
        /// <summary>
        /// UTF-16 is used on both directions, so each character takes two bytes on the wire.
        /// </summary>
        private static readonly Encoding MessageEncoding = Encoding.Unicode;

        private TcpListener listener;
        private TcpClient client;

        private char[] buffer;
        private NetworkStream networkStream;
        private StreamReader networkStreamReader;

        public int Port { get; private set; } = DefaultPort;
        /// <summary>
        /// True only after AcceptClient has set the stream and while the TCP client reports
        /// connected.
        /// </summary>
        public bool Connected => networkStream != null && client.Connected;
        public bool AcceptReceived => networkStream != null && client.Connected;

        public void Start()
        {
            // First try custom port, then any random.
            foreach (var port in new[] { DefaultPort, 0 })
            {
                var tempListener = new TcpListener(IPAddress.Loopback, port);
                // Prevents another socket from sharing the chosen port.
                tempListener.ExclusiveAddressUse = true;
                try
                {
                    // Backlog of one, because only one AR client is expected to connect.
                    tempListener.Start(1);
                }
                catch (SocketException ex)
                {
                    // When failed on random port.
                    if (port == 0)
                    {
                        // Only a failure on the OS-chosen port ends Start with an exception; a
                        // busy default port falls through to the next attempt.
                        throw ex;
                    }
                    continue;
                }
                listener = tempListener;
                break;
            }
            // Report actually used port (instead of potential 0).
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            if (log.IsDebugEnabled)
            {
                log.Debug($"Listens on: {Port}");
            }
        }

        public async Task AcceptClient()
        {
            try
            {
                // Stopping the listener in Dispose while this await is pending ends it with
                // ObjectDisposedException, handled below as a quiet cancel.
                client = await listener.AcceptTcpClientAsync();
            }
            catch (ObjectDisposedException)
            {
                // User pressed stop button before Unity client connected.
                return;
            }
            catch (Exception ex)
            {
                log.Error("AcceptClient failed.", ex);
                return;
            }
            log.Info($"New connection on: {Port}");
            networkStream = client.GetStream();
            // Half the receive buffer size in chars, since each UTF-16 char is two bytes.
            buffer = new char[client.ReceiveBufferSize / 2];
            networkStreamReader = new StreamReader(networkStream, MessageEncoding);
        }

        /// <returns>Returns Null when client closed connection.</returns>
        public async Task<string> Read()
        {
            // Stays 0 when reading throws, so any read failure is reported to the caller as a
            // closed connection (null).
            var read = 0;
            try
            {
                read = await networkStreamReader.ReadAsync(buffer, 0, buffer.Length);
            }
            catch (IOException ex) when (ex.InnerException is SocketException sex)
            {
                // Eg. hard system shutdown.
                if (IgnoreSocketException(sex))
                {
                    log.Warn($"Read failed, socket error: {sex.ErrorCode} {sex.Message}");
                }
                else
                {
                    log.Error($"Read failed, socket error: {sex.ErrorCode} {sex.Message}");
                }
            }
            catch (Exception ex)
            {
                log.Error("Read failed.", ex);
            }
            if (read == 0)
            {
                return null;
            }
            if (log.IsDebugEnabled)
            {
                log.Debug($"Read chunk of size {read}.");
            }
            // Returns only the chars read; a chunk may hold part of a message or several messages.
            return new string(buffer, 0, read);
        }

        public async Task WriteAsync(string str)
        {
            if (!Connected)
            {
                return;
            }
            var bytes = MessageEncoding.GetBytes(str);
            await WriteAsync(bytes);
        }

        public void Dispose()
        {
            var tempListener = listener;
            if (tempListener == null)
            {
                return;
            }
            try
            {
                tempListener.Stop();
            }
            catch (Exception ex)
            {
                log.Error("Listener stop failed.", ex);
            }
        }

        private async Task WriteAsync(byte[] buffer)
        {
            if (!client.Connected)
            {
                return;
            }
            try
            {
                await networkStream.WriteAsync(buffer, 0, buffer.Length);
            }
            catch (IOException ex) when (ex.InnerException is SocketException sex)
            {
                if (IgnoreSocketException(sex))
                {
                    log.Warn($"Write failed, socket error: {sex.ErrorCode} {sex.Message}");
                }
                else
                {
                    log.Error($"Write failed, socket error: {sex.ErrorCode} {sex.Message}");
                }
            }
            catch (Exception ex)
            {
                log.Error("Write failed.", ex);
            }
        }

        /// <summary>
        /// Connection reset or abort usually means the peer went away, so these are downgraded to
        /// warnings.
        /// </summary>
        private static bool IgnoreSocketException(SocketException sex)
        {
            switch (sex.SocketErrorCode)
            {
                case SocketError.ConnectionReset:
                case SocketError.ConnectionAborted:
                    return true;
                default:
                    return false;
            }
        }
    }
}
