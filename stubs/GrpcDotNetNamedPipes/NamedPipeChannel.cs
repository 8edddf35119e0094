// Stand-in for GrpcDotNetNamedPipes.NamedPipeChannel: gRPC (HTTP/2) over a local named pipe, on Linux a Unix domain socket.
using System.IO.Pipes;
using Grpc.Core;
using Grpc.Net.Client;

namespace GrpcDotNetNamedPipes
{
    public class NamedPipeChannel : ChannelBase
    {
        /// <summary>How long a connect waits for the pipe before the call fails as unavailable.</summary>
        private const int ConnectTimeoutMs = 3000;

        private readonly GrpcChannel _channel;

        public NamedPipeChannel(string serverName, string pipeName) : base(pipeName)
        {
            var handler = new SocketsHttpHandler
            {
                ConnectCallback = async (context, cancellationToken) =>
                {
                    var pipe = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                    try
                    {
                        await pipe.ConnectAsync(ConnectTimeoutMs, cancellationToken);
                        return pipe;
                    }
                    catch
                    {
                        await pipe.DisposeAsync();
                        throw;
                    }
                }
            };
            // The host name is not used for the connection, only for the HTTP/2 requests.
            _channel = GrpcChannel.ForAddress("http://localhost", new GrpcChannelOptions { HttpHandler = handler });
        }

        public override CallInvoker CreateCallInvoker() => _channel.CreateCallInvoker();

        protected override Task ShutdownAsyncCore()
        {
            _channel.Dispose();
            return Task.CompletedTask;
        }
    }
}
