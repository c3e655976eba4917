/*
 * Hosts the local order client in a service process. Client callbacks and GPS positions go to the
 * other side as named events over Remoting, and calls that arrive by name are passed to the
 * client. The main thread blocks until the "Close" command sets an event, then shuts down
 * Remoting, GPS and the client in that order.
 */
using System;
using System.Net;
using System.Threading;
using Common;

namespace TaxiTerminal
{
    /// <summary>
    /// Сервис терминала: runs the local client for the terminal, answers its calls through
    /// Remoting, forwards the client's events and the GPS positions, and ends once it has answered
    /// "Close".
    /// </summary>
    static class Program
    {
        static void Main()
        {
            // POST requests then send their body at once instead of first waiting for a
            // 100-Continue reply.
            ServicePointManager.Expect100Continue = false;
            ManualResetEvent closing = new ManualResetEvent(false);
            Client client = ClientToLocal.GetInstance();
            Remoting remoting = new Remoting("service", "client");

            // The orders get an array of their own because an Order[] would convert to object[]
            // and stand for the whole argument list, while the int[] of ids cannot convert and
            // passes as one argument.
            client.onOrdersAdded = orders => remoting.SendEvent("OrdersAdded", new object[] { orders });
            client.onOrdersRemoved = ids => remoting.SendEvent("OrdersRemoved", ids);
            client.onDistanceChanged = distance => remoting.SendEvent("DistanceChanged", distance);
            client.onGPSStatusChanged = status => remoting.SendEvent("GPSStatusChanged", status);
            GPSProxy gps = new GPSProxy(true);
            gps.PositionChanged += (sender, e) => remoting.SendEvent("PositionChanged", e.Position.latitude, e.Position.longitude);
            gps.Start();

            remoting.onCall = delegate(string name, object[] arguments)
            {
                switch (name)
                {
                    case "Login":
                        return client.Login((string)arguments[0], (string)arguments[1]);
                    case "OrderStatusChanged":
                        Order order = new Order();
                        order.id = (int)arguments[0];
                        return client.SetOrderStatus(order, (OrderStatus)(int)arguments[1], (int)arguments[2]);
                    case "GetOrder":
                        return client.GetOrder((int)arguments[0]);
                    default:
                        // Any other call name is taken as a command whose text is the first
                        // argument; closing is set before that command reaches the client.
                        if ((string)arguments[0] == "Close")
                        {
                            closing.Set();
                        }
                        return client.SendCommand((string)arguments[0]);
                }
            };

            closing.WaitOne();
            // Close waits until the answer to "Close" has been sent.
            remoting.Close();
            gps.Close();
            client.Close();
        }
    }
}
