/*
 * Runs the DotNetty TCP listener for controller connections and gives each accepted socket its own
 * ControllerChanne handler. A caller takes a number from NextGeneration and passes it to
 * RunServerAsync. The loop keeps the port bound until Stop clears isStart or a newer generation is
 * issued, then closes the listener and shuts down both event loop groups.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DotNetty.Buffers;
using DotNetty.Transport.Bootstrapping;
using DotNetty.Transport.Channels;
using DotNetty.Transport.Channels.Sockets;

namespace DotNettyServer
{
    internal class TcpConnServer
    {
        private static bool isStart=false;
        private static int generation = 0; // 每次启动一代：Stop 后立即再启动时，上一代的循环也会结束

        /// <summary>
        /// 启动请求时取一代：后请求的启动胜出，与线程池先运行哪个任务无关
        /// </summary>
        public static int NextGeneration()
        {
            // Interlocked.Increment gives concurrent requests distinct, increasing numbers.
            return Interlocked.Increment(ref generation);
        }

        public async static void RunServerAsync(int strControllerPort, int gen)
        {
            IEventLoopGroup bossGroup = new MultithreadEventLoopGroup();
            IEventLoopGroup workerGroup = new MultithreadEventLoopGroup();
            // A Stop that ran before this line is overwritten here, so that earlier stop does not
            // end this run.
            isStart = true;
            try
            {
                var bootstrap = new ServerBootstrap();
                bootstrap.Group(bossGroup, workerGroup)
                    .Channel<TcpServerSocketChannel>()
                    .Option(ChannelOption.SoBacklog, 100)
                    .Option(ChannelOption.SoKeepalive, true)
                    .ChildHandler(new ActionChannelInitializer<ISocketChannel>(channel =>
                    {
                        // 给通道加载处理程序
                        IChannelPipeline pipeline = channel.Pipeline;
                        // A new handler per child channel, because ControllerChanne holds
                        // per-connection state.
                        pipeline.AddLast(new ControllerChanne());
                    }))
                    .ChildOption(ChannelOption.TcpNodelay, true)
                    .ChildOption(ChannelOption.SoKeepalive, true);

                IChannel bootstrapChannel = await bootstrap.BindAsync(strControllerPort);
                AcsTcp.Server.TCPLog.SetLog("服务启动完成...");
                // Example: a run with gen 1 ends within about 100 ms after NextGeneration returns
                // 2; Thread.Sleep blocks the thread running this method.
                while (isStart && gen == generation)
                {
                    Thread.Sleep(100);
                }
                await bootstrapChannel.CloseAsync();
                AcsTcp.Server.TCPLog.SetLog("服务关闭...");
            }
            catch (Exception e) { AcsTcp.Server.TCPLog.SetLog("服务启动失败:" + e.Message); } // 端口被占用等：记日志，不让 async void 的异常结束进程
            finally
            {
                // Runs even when binding fails, giving each group a 100 ms quiet period and a
                // one-second timeout.
                await Task.WhenAll(
                    bossGroup.ShutdownGracefullyAsync(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1)),
                    workerGroup.ShutdownGracefullyAsync(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1)));
            }
        }

        public static void Stop()
        {
            isStart = false;
        }

    }
}
