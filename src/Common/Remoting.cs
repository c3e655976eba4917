using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Mono.Unix;

namespace Common
{
    /// <summary>
    /// Связь терминала с сервисом TaxiService: two point-to-point queues between two processes of
    /// this machine, named by the two strings. Each side reads its own queue (a datagram socket in
    /// the temporary folder) and writes to the other's. What the other side cannot take yet, while
    /// its queue is not open, waits in order and is sent when it opens.
    /// The terminal's calls return deferreds that the reply fires or fails, or that time out; the
    /// service's events reach the on... delegates. The service answers the calls through onCall.
    /// </summary>
    public class Remoting
    {
        public delegate void OrdersAddedDelegate(Order[] orders);
        public delegate void OrdersRemovedDelegate(int[] ids);
        public delegate void DistanceChangedDelegate(double distance);
        public delegate void GPSStatusChangedDelegate(int status);
        public delegate void PositionChangedDelegate(double latitude, double longitude);
        public delegate AbstractDeferred CallDelegate(string name, object[] arguments);

        public OrdersAddedDelegate onOrdersAdded;
        public OrdersRemovedDelegate onOrdersRemoved;
        public DistanceChangedDelegate onDistanceChanged;
        public GPSStatusChangedDelegate onGPSStatusChanged;
        public PositionChangedDelegate onPositionChanged;
        public CallDelegate onCall;

        /// <summary>
        /// A call has an id and a name, its reply the same id and no name, an event no id.
        /// </summary>
        [Serializable]
        private class Message
        {
            public int id;
            public string name;
            public object[] arguments;
            public string error;
        }

        private const int TickPeriod = 100;
        /// <summary>
        /// How long a message waits for the other side's queue to open.
        /// </summary>
        private static readonly TimeSpan QueueLife = TimeSpan.FromMinutes(1);

        private NLog.Logger logger = NLog.LogManager.GetLogger("Common.Remoting");
        private string localPath;
        private UnixEndPoint remote;
        private Socket socket;
        private int lastId;
        private Dictionary<int, AbstractDeferred> pending = new Dictionary<int, AbstractDeferred>();
        private Queue<KeyValuePair<DateTime, byte[]>> outgoing = new Queue<KeyValuePair<DateTime, byte[]>>();
        private object handling = new object();
        private Timer timer;

        public Remoting(string local, string remote)
        {
            localPath = Path.Combine(Path.GetTempPath(), "TaxiTerminal." + local);
            this.remote = new UnixEndPoint(Path.Combine(Path.GetTempPath(), "TaxiTerminal." + remote));
            Open();
            timer = new Timer(Tick, null, TickPeriod, TickPeriod);
        }

        public Deferred<bool> Login(string login, string pass)
        {
            return Call(new Deferred<bool>(), "Login", login, pass);
        }

        public Deferred OrderStatusChanged(int orderId, int status, int driveUp)
        {
            return Call(new Deferred(), "OrderStatusChanged", orderId, status, driveUp);
        }

        public Deferred SendCommand(string command)
        {
            return Call(new Deferred(), "SendCommand", command);
        }

        public Deferred<Order> GetOrder(int orderId)
        {
            return Call(new Deferred<Order>(), "GetOrder", orderId);
        }

        /// <summary>
        /// Raises the on... delegate of this name on the other side.
        /// </summary>
        public void SendEvent(string name, params object[] arguments)
        {
            Message message = new Message();
            message.name = name;
            message.arguments = arguments;
            Send(message);
        }

        /// <summary>
        /// Opens both queues anew, after the other side was restarted.
        /// </summary>
        public void RecreateQueues()
        {
            Socket old = socket;
            Open();
            old.Close();
        }

        /// <summary>
        /// A call being answered is answered first, and what waits is sent once more.
        /// </summary>
        public void Close()
        {
            lock (handling)
            {
                timer.Dispose();
                Flush();
                socket.Close();
                File.Delete(localPath);
            }
        }

        private void Open()
        {
            // A process that died leaves its socket file behind.
            File.Delete(localPath);
            socket = new Socket(AddressFamily.Unix, SocketType.Dgram, ProtocolType.Unspecified);
            socket.Bind(new UnixEndPoint(localPath));
            Thread receiver = new Thread(Receive);
            receiver.IsBackground = true;
            receiver.Start(socket);
        }

        private T Call<T>(T deferred, string name, params object[] arguments) where T : AbstractDeferred
        {
            Message message = new Message();
            message.name = name;
            message.arguments = arguments;
            lock (pending)
            {
                message.id = ++lastId;
                pending.Add(message.id, deferred);
            }
            Send(message);
            return deferred;
        }

        private void Send(Message message)
        {
            MemoryStream data = new MemoryStream();
            new BinaryFormatter().Serialize(data, message);
            lock (outgoing)
            {
                outgoing.Enqueue(new KeyValuePair<DateTime, byte[]>(DateTime.Now, data.ToArray()));
            }
            Flush();
        }

        private void Flush()
        {
            lock (outgoing)
            {
                while (outgoing.Count > 0)
                {
                    if (DateTime.Now - outgoing.Peek().Key < QueueLife)
                    {
                        try
                        {
                            socket.SendTo(outgoing.Peek().Value, remote);
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                    outgoing.Dequeue();
                }
            }
        }

        /// <summary>
        /// Counts the pending calls' Timeout down and fails those that ran out, then sends what
        /// waits.
        /// </summary>
        private void Tick(object state)
        {
            List<AbstractDeferred> expired = new List<AbstractDeferred>();
            lock (pending)
            {
                foreach (int id in new List<int>(pending.Keys))
                {
                    pending[id].Timeout -= TickPeriod;
                    if (pending[id].Timeout <= 0)
                    {
                        expired.Add(pending[id]);
                        pending.Remove(id);
                    }
                }
            }
            foreach (AbstractDeferred deferred in expired)
            {
                deferred.Error(new TimeoutException("Timeout"));
            }
            Flush();
        }

        private void Receive(object queue)
        {
            Socket own = (Socket)queue;
            byte[] buffer = new byte[256 * 1024];
            while (true)
            {
                Message message;
                try
                {
                    int length = own.Receive(buffer);
                    message = (Message)new BinaryFormatter().Deserialize(new MemoryStream(buffer, 0, length));
                }
                catch (Exception)
                {
                    // The queue was closed or opened anew.
                    return;
                }
                try
                {
                    Handle(message);
                }
                catch (Exception exception)
                {
                    logger.Error("Message {0} failed: {1}", message.name, exception);
                }
            }
        }

        private void Handle(Message message)
        {
            if (message.id == 0)
            {
                Delegate handler = (Delegate)GetType().GetField("on" + message.name).GetValue(this);
                if (handler != null)
                {
                    handler.DynamicInvoke(message.arguments);
                }
            }
            else if (message.name == null)
            {
                AbstractDeferred deferred;
                lock (pending)
                {
                    if (!pending.TryGetValue(message.id, out deferred))
                    {
                        return;
                    }
                    pending.Remove(message.id);
                }
                deferred.Complete(message.arguments[0], message.error == null ? null : new Exception(message.error));
            }
            else
            {
                // Calls are answered one at a time, in the order they came.
                lock (handling)
                {
                    AbstractDeferred deferred = onCall(message.name, message.arguments);
                    deferred.Wait();
                    Message reply = new Message();
                    reply.id = message.id;
                    reply.arguments = new object[] { deferred.result };
                    reply.error = deferred.error == null ? null : deferred.error.Message;
                    Send(reply);
                }
            }
        }
    }
}
