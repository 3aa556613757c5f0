/*
 * Holds one WebSocket client's identity and four stores of outgoing messages, and drains them on a
 * background task in a fixed priority order. Start launches ProcessTasks once, and Stop clears
 * isRunning and waits up to one second for the loop to end. Each pass sends at most one message
 * from oneTask, or else everything currently in onlyTask, or else one from BCTask, or else one
 * from task, then sleeps 10 ms. Lower stores are therefore served only while every higher one is
 * empty. Sends are skipped when the socket is missing or closed.
 */
using SuperSocket.SocketBase;
using SuperWebSocket;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WebServer2
{
    /// <summary>
    /// webSocket客户端
    /// </summary>
    public class APSession
    {
        public string SessionID;
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserID;
        /// <summary>
        /// 登录时间
        /// </summary>
        public DateTime LoginTime;
        /// <summary>
        /// websocket
        /// </summary>
        public WebSocketSession ws;
        /// <summary>
        /// 待处理任务--不可取消
        /// </summary>
        public ConcurrentQueue<string> oneTask = new ConcurrentQueue<string>();
        /// <summary>
        /// 待处理任务
        /// </summary>
        public ConcurrentQueue<string> task = new ConcurrentQueue<string>();
        /// <summary>
        /// 待处理任务--可取消
        /// </summary>
        public ConcurrentQueue<string> BCTask = new ConcurrentQueue<string>();
        /// <summary>
        /// 待处理任务--永远只识别 该队列的最后一条数据
        /// </summary>
        public ConcurrentDictionary<int, string> onlyTask = new ConcurrentDictionary<int, string>();

        private Task _processingTask;
        public bool isRunning = false;

        public void Start()
        {
            // A second Start while the loop is running does nothing, so only one loop drains the
            // queues.
            if (!isRunning)
            {
                isRunning = true;
                _processingTask = Task.Run(() => ProcessTasks());
            }
        }

        public void Stop()
        {
            isRunning = false;
            if (_processingTask != null)
            {
                try
                {
                    // Wait returns after at most 1000 ms even if the loop has not finished; the
                    // loop itself exits the next time it checks isRunning.
                    _processingTask.Wait(1000);
                }
                catch (AggregateException) { }
            }
        }

        private void ProcessTasks()
        {
            while (isRunning)
            {
                try
                {
                    // 优先级1: oneTask 队列
                    if (oneTask.TryDequeue(out string message))
                    {
                        // The continue starts the next pass from the top, so a message newly added
                        // to oneTask is sent before anything in the lower stores.
                        SendMessage(message);
                        Thread.Sleep(10);
                        continue;
                    }

                    // 优先级2: onlyTask 字典
                    if (onlyTask.Count > 0)
                    {
                        // 获取并发送所有任务
                        foreach (var key in onlyTask.Keys.ToArray())
                        {
                            // TryRemove fails without throwing if the key is already gone, and it
                            // returns the value as it is at the moment of removal.
                            if (onlyTask.TryRemove(key, out message))
                            {
                                SendMessage(message);
                            }
                        }
                        Thread.Sleep(10);
                        continue;
                    }

                    // 优先级3: BCTask 队列
                    if (BCTask.TryDequeue(out message))
                    {
                        SendMessage(message);
                        Thread.Sleep(10);
                        continue;
                    }

                    // 优先级4: task 队列
                    if (task.TryDequeue(out message))
                    {
                        SendMessage(message);
                        Thread.Sleep(10);
                        continue;
                    }

                    // Idle wait when all four stores are empty, which keeps the loop from
                    // spinning.
                    Thread.Sleep(10);
                }
                catch (Exception ex)
                {
                    WebServer.WebSocketLog.SetLog("Task processing error: " + ex.Message);
                    // A longer 100 ms pause after an error keeps a repeating failure from flooding
                    // the log.
                    Thread.Sleep(100);
                }
            }
        }

        private void SendMessage(string message)
        {
            // A message dequeued while the socket is absent or disconnected is dropped, not put
            // back in its store.
            if (ws == null || !ws.Connected) return;

            try
            {
                ws.Send(message);
            }
            catch (Exception ex)
            {
                WebServer.WebSocketLog.SetLog("Send message error: " + ex.Message);
            }
        }
    }
}
