/*
 * Polls a dispatch server for orders on a timer and compares each answer with the ids already
 * reported in the current session. Login posts the credentials, stores the session id and resets
 * the reported set. Start and Stop switch the timer, whose callback Poll posts the session id and
 * the last known position, reads each order element through ReadOrder and Number, and raises
 * events for new and vanished ids. One lock guards the reported ids and the session swap, and it
 * also keeps a poll from running beside another poll or a login. ChangeOrderStatus posts a single
 * change, and Check turns an error answer into an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;

namespace Common
{
    /// <summary>
    /// Клиент диспетчерского веб-сервера. After Start the order feed is polled every few seconds:
    /// OrdersAdded carries the orders not yet announced in this session, OrdersRemoved the ids
    /// that are gone, then Synchronized follows.
    /// </summary>
    public class WebClient
    {
        public delegate void AddOrders(Order[] orders);
        public delegate void RemoveOrdersById(int[] ids);

        /// <summary>
        /// Milliseconds between polls, used both as the delay before the first poll after Start and
        /// as the period.
        /// </summary>
        private const int PollPeriod = 3000;

        public event EventHandler Synchronized;
        public event AddOrders OrdersAdded;
        public event RemoveOrdersById OrdersRemoved;

        public string Server;
        /// <summary>
        /// This class reads the "login" and "order" entries and appends them to Server, so a
        /// missing key throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, string> Urls = new Dictionary<string, string>();
        /// <summary>
        /// Null until a login succeeds, and null again after a refused one; every feed and status
        /// request posts it as it stands.
        /// </summary>
        public string SID;
        /// <summary>
        /// Read once per poll; when it is null, the poll passes null for both latitude and
        /// longitude.
        /// </summary>
        public Position Position;

        private NLog.Logger logger = NLog.LogManager.GetLogger("Common.WebClient");
        private HttpHelper http = new HttpHelper();
        /// <summary>
        /// Ids reported through OrdersAdded and not yet through OrdersRemoved since the last Login;
        /// read and changed only while pollLock is held.
        /// </summary>
        private List<int> announced = new List<int>();
        private object pollLock = new object();
        private Timer pollTimer;

        public WebClient()
        {
            // Created stopped, with an infinite due time and period, so nothing polls before
            // Start; the callback runs on thread-pool threads and can fire again before the
            // previous call has ended.
            pollTimer = new Timer(Poll, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Refused credentials give false; a server that cannot be reached throws. A new session
        /// announces its orders anew, so those announced in the last one are removed first.
        /// </summary>
        public bool Login(string login, string pass)
        {
            // The post runs outside the lock, so a slow server does not hold polls back; only the
            // swap below is locked.
            XmlElement answer = http.Post(Server + Urls["login"], "login", login, "pass", pass);
            int[] gone;
            lock (pollLock)
            {
                // The swap is locked so that a poll cannot compare against the old session's ids
                // or add them back after the clear. Example: with 101 and 102 announced, Login
                // reports OrdersRemoved [101, 102], and the next poll announces every order of the
                // new session as added.
                gone = announced.ToArray();
                announced.Clear();
                // Any root other than session, an error for instance, leaves SID null.
                SID = answer.Name == "session" ? answer.GetAttribute("sid") : null;
            }
            // Raised after the lock is released, so handlers do not block polls.
            if (gone.Length > 0 && OrdersRemoved != null)
            {
                OrdersRemoved(gone);
            }
            return SID != null;
        }

        /// <summary>
        /// The first poll comes one period after Start; starting again changes nothing.
        /// </summary>
        public void Start()
        {
            // Change restarts the countdown, so each call puts the next poll one full period after
            // that call.
            pollTimer.Change(PollPeriod, PollPeriod);
        }

        public void Stop()
        {
            // Stops future callbacks only; a poll that is already running finishes and can still
            // raise its events.
            pollTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Throws an Exception with the server's text when it refuses the change.
        /// </summary>
        public void ChangeOrderStatus(Order order, OrderStatus status)
        {
            // A post that carries an id is a status change for that order; status goes as its
            // number, and driveUp comes from the order passed in.
            Check(http.Post(Server + Urls["order"],
                "sid", SID, "id", order.id, "status", (int)status, "driveUp", order.driveUp));
        }

        private static XmlElement Check(XmlElement answer)
        {
            // Only a root named error counts as a refusal; any other answer goes back to the
            // caller unchanged.
            if (answer.Name == "error")
            {
                throw new Exception(answer.InnerText);
            }
            return answer;
        }

        /// <summary>
        /// A failed poll is logged and the next one goes on. Polls never overlap.
        /// </summary>
        private void Poll(object state)
        {
            // TryEnter rather than lock: when Login or an earlier poll holds the lock, this tick
            // is skipped without waiting, so callbacks never queue up behind each other.
            if (!Monitor.TryEnter(pollLock))
            {
                return;
            }
            Order[] added;
            int[] gone;
            try
            {
                // Copied once so that the null test and both coordinates come from the same object
                // even if another thread replaces Position.
                Position position = Position;
                XmlElement answer = Check(http.Post(Server + Urls["order"], "sid", SID,
                    "latitude", position == null ? null : (object)position.latitude,
                    "longitude", position == null ? null : (object)position.longitude));

                List<Order> newOrders = new List<Order>();
                List<int> current = new List<int>();
                // Check throws on an error answer, so a refused session ends in the catch below
                // and raises no events.
                foreach (XmlElement node in answer.SelectNodes("order"))
                {
                    Order order = ReadOrder(node);
                    current.Add(order.id);
                    // Because the check and the add happen inside the loop, a duplicate id within
                    // one answer is taken only at its first element.
                    if (!announced.Contains(order.id))
                    {
                        newOrders.Add(order);
                        announced.Add(order.id);
                    }
                }
                // gone has to be taken before RemoveAll drops those ids. Example: announced 101,
                // 102, 103 and a feed of 101, 103, 104 give added [104], gone [102] and announced
                // 101, 103, 104.
                gone = announced.FindAll(id => !current.Contains(id)).ToArray();
                announced.RemoveAll(id => !current.Contains(id));
                added = newOrders.ToArray();
            }
            catch (Exception exception)
            {
                // The return still runs the finally, so the lock is released and the next tick
                // tries again.
                logger.Error("Order feed failed: {0}", exception.Message);
                return;
            }
            finally
            {
                Monitor.Exit(pollLock);
            }

            // Events fire in the order added, removed, Synchronized, and Synchronized follows
            // every successful poll even when nothing changed.
            if (added.Length > 0 && OrdersAdded != null)
            {
                OrdersAdded(added);
            }
            if (gone.Length > 0 && OrdersRemoved != null)
            {
                OrdersRemoved(gone);
            }
            if (Synchronized != null)
            {
                Synchronized(this, EventArgs.Empty);
            }
        }

        private static Order ReadOrder(XmlElement node)
        {
            Order order = new Order();
            // The id must parse, so an element without one throws, and the whole poll is logged as
            // failed.
            order.id = int.Parse(node.GetAttribute("id"));
            // The status goes through double and then int, so a fractional value is truncated
            // before the enum cast; for example, "2.7" gives status 2.
            order.status = (OrderStatus)(int)Number(node, "status");
            order.address = node.GetAttribute("address");
            order.destination = node.GetAttribute("destination");
            // The time is required and is read in the invariant culture, whatever the device's
            // regional settings.
            order.time = DateTime.Parse(node.GetAttribute("time"), CultureInfo.InvariantCulture);
            order.driveUp = (int)Number(node, "driveUp");
            order.callPrice = Number(node, "callPrice");
            order.perKmPrice = Number(node, "perKmPrice");
            order.perHourPrice = Number(node, "perHourPrice");
            order.totalPrice = Number(node, "totalPrice");
            order.waitPrice = Number(node, "waitPrice");
            order.luggageType = (int)Number(node, "luggageType");
            // Only the exact strings "1" and "true" count; "True", "0" or a missing attribute give
            // false.
            order.tripBusiness = node.GetAttribute("tripBusiness") == "1" || node.GetAttribute("tripBusiness") == "true";
            return order;
        }

        private static double Number(XmlElement node, string name)
        {
            string value = node.GetAttribute(name);
            // GetAttribute returns an empty string for a missing attribute, and that maps to 0;
            // any other text must parse in the invariant culture, with a dot as the decimal
            // separator, or the poll fails.
            return value == "" ? 0 : double.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
