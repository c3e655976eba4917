using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Common;
using Mono.Data.Sqlite;
using TaxiTerminal;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The terminal's local client, as MainForm runs it, against the dispatch server stand-in.
    /// </summary>
    [Collection("dispatch")]
    public class ClientToLocalTests
    {
        private DispatchFixture dispatch;
        private Client client = ClientToLocal.GetInstance();
        private List<int> added = new List<int>();
        private List<int> removed = new List<int>();

        public ClientToLocalTests(DispatchFixture dispatch)
        {
            this.dispatch = dispatch;
            // xUnit builds a new instance for each test, so every test starts from the reset data.
            dispatch.Reset();
        }

        /// <summary>
        /// Logs in and waits for the first feed of a new session.
        /// </summary>
        private void LogInAndWaitForOrders()
        {
            client.onOrdersAdded = orders => { lock (added) added.AddRange(orders.Select(o => o.id)); };
            client.onOrdersRemoved = ids => { lock (removed) removed.AddRange(ids); };
            Assert.True(Wait.Result(client.Login("ivanov", "1111")));
            // Removals reported while the login is handled are dropped, so removed holds only what
            // the test itself causes; the wait then expects the three orders of the reset data.
            lock (removed) removed.Clear();
            Wait.Until(() => added.Count == 3);
        }

        private static long Count(string sql)
        {
            using (SqliteConnection db = new SqliteConnection("Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "taxi.db")))
            {
                db.Open();
                // SQLite returns COUNT(*) as a 64-bit integer, hence the cast to long.
                return (long)new SqliteCommand(sql, db).ExecuteScalar();
            }
        }

        [Fact]
        public void LoginTellsRefusedCredentialsFromAnUnreachableServer()
        {
            Assert.False(Wait.Result(client.Login("ivanov", "0000")));
            Assert.True(Wait.Result(client.Login("petrov", "2222")));

            dispatch.Server.Stop();
            try
            {
                // ThrowsAny accepts any exception type for the unreachable server, while the
                // refusals in the other tests use Throws<Exception>, which matches that exact type
                // only.
                Assert.ThrowsAny<Exception>(() => Wait.Result(client.Login("ivanov", "1111")));
            }
            finally
            {
                // Restarted in the finally block so that later tests in the collection can still
                // reach a server.
                dispatch.Start();
            }
        }

        [Fact]
        public void FeedAnnouncesEachOrderOnceAndRemovesTheGoneOnes()
        {
            LogInAndWaitForOrders();
            Assert.Equal(new[] { 101, 102, 103 }, added.OrderBy(id => id));
            Wait.Done(client.SetOrderStatus(Wait.Result(client.GetOrder(102)), OrderStatus.Accepted, 5));

            dispatch.Edit(data => data.DocumentElement.RemoveChild(data.SelectSingleNode("//order[@id='102']")));
            Wait.Until(() => removed.Contains(102));
            // The pause lets further feeds pass, so an order announced twice or removed again
            // would show in the counts below.
            System.Threading.Thread.Sleep(3500);
            Assert.Equal(3, added.Count);
            Assert.Equal(new[] { 102 }, removed);
            // Losing the accepted order 102 also clears the current order.
            Assert.Null(client.CurrentOrder);
            Assert.Throws<Exception>(() => Wait.Result(client.GetOrder(102)));
        }

        [Fact]
        public void StatusChangesReachTheServerAndARefusalCarriesItsText()
        {
            LogInAndWaitForOrders();
            Order order = Wait.Result(client.GetOrder(103));
            Wait.Done(client.SetOrderStatus(order, OrderStatus.Accepted, 10));
            // The server keeps driveUp only with status 1, which is the value Accepted is posted
            // as.
            Assert.Equal("1", dispatch.Order(103).GetAttribute("status"));
            Assert.Equal("10", dispatch.Order(103).GetAttribute("driveUp"));
            Assert.Same(order, client.CurrentOrder);
            foreach (OrderStatus status in new[] { OrderStatus.Pulledup, OrderStatus.Onload, OrderStatus.Finished })
            {
                Wait.Done(client.SetOrderStatus(order, status, 0));
            }
            // Status 5 is the server's Finished; from then on the feed leaves 103 out, and the
            // client has no current order.
            Assert.Equal("5", dispatch.Order(103).GetAttribute("status"));
            Assert.Null(client.CurrentOrder);

            dispatch.Edit(data =>
            {
                XmlElement held = (XmlElement)data.SelectSingleNode("//order[@id='101']");
                held.SetAttribute("status", "1");
                held.SetAttribute("driver", "petrov");
            });
            // Order 101 is made to look accepted by another driver, so the server refuses the
            // change; its text reaches the caller as the exception message, and there is still no
            // current order.
            Exception refusal = Assert.Throws<Exception>(() => Wait.Done(client.SetOrderStatus(Wait.Result(client.GetOrder(101)), OrderStatus.Accepted, 5)));
            Assert.Equal("Заказ принят другим водителем", refusal.Message);
            Assert.Null(client.CurrentOrder);
        }

        [Fact]
        public void SessionAndOrdersAreStoredUntilLogout()
        {
            LogInAndWaitForOrders();
            Wait.Until(() => Count("SELECT COUNT(*) FROM orders") == 3);
            Assert.Equal(1, Count("SELECT COUNT(*) FROM session WHERE login = 'ivanov' AND sid IS NOT NULL AND synchronized IS NOT NULL"));

            Wait.Done(client.SendCommand("Logout"));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM session"));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM orders"));
            Assert.Throws<Exception>(() => Wait.Result(client.GetOrder(101)));
        }
    }
}
