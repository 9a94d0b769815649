/*
 * Carries a command line from a second process to the running one over a named pipe. The running
 * process calls RegisterServer, which opens an inbound pipe with a single instance and serves it
 * on a thread-pool task. The second process calls GetClientHandler and then Ping. That writes the
 * argument count as an Int32 and then each argument as a length-prefixed string, the same layout
 * ReadArgs reads back. Both sides build the pipe name from the user name, the channel name and
 * PROXY_OBJECT_NAME, so they meet only when both use the same channel name under the same user
 * name.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Threading.Tasks;
using alroVel;

namespace EvriNia
{
    /// <summary>
    /// A second start of the program hands its command line to the running one (<see cref="IpcHandler.Ping"/>)
    /// over a named pipe that only the current user can open.
    /// </summary>
    public class AppIpc
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        public static readonly string PROXY_OBJECT_NAME = "IpcHandler";

        private const int CONNECT_TIMEOUT = 2000;

        public AppIpc(string channelName)
        {
            // For user "user1" and channel "ch", ChannelName is "user1_ch" and PipeName is
            // "user1_ch_IpcHandler".
            channelName = string.Format("{0}_{1}", System.Environment.UserName, channelName);
            ChannelName = channelName;
        }

        private string ChannelName { get; set; }

        private string PipeName
        {
            get { return ChannelName + "_" + PROXY_OBJECT_NAME; }
        }

        public void RegisterServer()
        {
            // The pipe is created synchronously, so a creation error is thrown from RegisterServer
            // itself; only the serving loop runs in the background.
            NamedPipeServerStream pipe = CreateServerPipe();
            Task.Run(() => Serve(pipe));
        }

        public IpcHandler GetClientHandler()
        {
            return new ClientHandler(PipeName);
        }

        private NamedPipeServerStream CreateServerPipe()
        {
            return new NamedPipeServerStream(PipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
        }

        // one call a connection, each on a new handler
        private async Task Serve(NamedPipeServerStream pipe)
        {
            try
            {
                while (true)
                {
                    string[] args;
                    using (pipe)
                    {
                        // BinaryReader disposes the stream in ReadArgs, and the using then
                        // disposes it again. Each pipe object serves exactly one connection.
                        await pipe.WaitForConnectionAsync();
                        args = ReadArgs(pipe);
                    }
                    // A new pipe is created before the call is handled, so the pipe name exists
                    // again while Ping runs.
                    pipe = CreateServerPipe();
                    try
                    {
                        // A failure inside Ping is logged and the loop continues. A failure while
                        // waiting or reading ends the loop, and the catch below logs it.
                        new IpcHandler().Ping(args);
                    }
                    catch (Exception ex)
                    {
                        log.Error("IPC call failed.", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("IPC server stopped.", ex);
            }
        }

        private static string[] ReadArgs(Stream stream)
        {
            using (var reader = new BinaryReader(stream))
            {
                // The count comes first; a negative or truncated count makes the read throw, which
                // stops the server loop.
                var args = new string[reader.ReadInt32()];
                for (int i = 0; i < args.Length; i++)
                    args[i] = reader.ReadString();
                return args;
            }
        }

        // the running program's handler as this one sees it: a call goes over the pipe
        private class ClientHandler : IpcHandler
        {
            private readonly string _pipeName;

            public ClientHandler(string pipeName)
            {
                _pipeName = pipeName;
            }

            public override void Ping(string[] args)
            {
                using (var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out, PipeOptions.CurrentUserOnly))
                using (var writer = new BinaryWriter(pipe))
                {
                    // Waits up to 2000 ms for the server; a timeout throws to the caller, which
                    // logs it.
                    pipe.Connect(CONNECT_TIMEOUT);
                    writer.Write(args.Length);
                    foreach (string arg in args)
                        writer.Write(arg);
                }
            }
        }
    }
}
