/*
 * Keeps one SQLite connection to taxi.db open in the program's base folder. The constructor
 * creates the session, orders and positions tables if they are absent. Every statement goes
 * through Execute, which binds the values in order as @p0, @p1 and so on. Execute runs under a
 * lock on this object, so calls from different threads take turns, and Close takes the same lock.
 * Times are stored as text in the sortable "s" format.
 */
using System;
using System.IO;
using Mono.Data.Sqlite;

namespace Common
{
    /// <summary>
    /// Локальная база: the session, the orders and the positions, in taxi.db beside the program.
    /// The schema is created on first use. Calls come from several threads and take turns.
    /// </summary>
    public class DBHelper
    {
        private SqliteConnection connection;

        public DBHelper()
        {
            connection = new SqliteConnection("Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "taxi.db"));
            connection.Open();
            // IF NOT EXISTS leaves the tables and their rows untouched on every start after the
            // first.
            Execute("CREATE TABLE IF NOT EXISTS session (login TEXT, pass TEXT, sid TEXT, synchronized TEXT)");
            Execute("CREATE TABLE IF NOT EXISTS orders (id INTEGER PRIMARY KEY, status INTEGER, address TEXT, destination TEXT, time TEXT, driveUp INTEGER, distance REAL)");
            Execute("CREATE TABLE IF NOT EXISTS positions (latitude REAL, longitude REAL, time TEXT)");
        }

        public void SaveLoginData(string login, string pass, string sid)
        {
            Execute("INSERT INTO session (login, pass, sid) VALUES (@p0, @p1, @p2)", login, pass, sid);
        }

        /// <summary>
        /// Stamps the session with the time of the last feed.
        /// </summary>
        public void UpdateSession()
        {
            // With no WHERE clause, every session row gets the same timestamp.
            Execute("UPDATE session SET synchronized = @p0", DateTime.Now.ToString("s"));
        }

        public void InsertOrder(Order order)
        {
            // INSERT OR REPLACE means an order whose id is already stored overwrites its row
            // instead of failing on the primary key.
            Execute("INSERT OR REPLACE INTO orders (id, status, address, destination, time, driveUp, distance) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                order.id, (int)order.status, order.address, order.destination, order.time.ToString("s"), order.driveUp, order.distance);
        }

        public void UpdateOrder(Order order)
        {
            // The placeholder numbers follow the order of the values, not their place in the SQL:
            // the id is passed first as @p0 although the statement uses it last.
            Execute("UPDATE orders SET status = @p1, driveUp = @p2, distance = @p3 WHERE id = @p0",
                order.id, (int)order.status, order.driveUp, order.distance);
        }

        public void DeleteOrder(int id)
        {
            Execute("DELETE FROM orders WHERE id = @p0", id);
        }

        public void InsertPosition(Position position)
        {
            // The stored time is when the row is written, not when the receiver took the fix.
            Execute("INSERT INTO positions (latitude, longitude, time) VALUES (@p0, @p1, @p2)",
                position.latitude, position.longitude, DateTime.Now.ToString("s"));
        }

        public void ClearSession()
        {
            Execute("DELETE FROM session");
        }

        public void ClearOrders()
        {
            Execute("DELETE FROM orders");
        }

        public void ClearPositions()
        {
            Execute("DELETE FROM positions");
        }

        public void Close()
        {
            lock (this)
            {
                connection.Close();
            }
        }

        private void Execute(string sql, params object[] values)
        {
            lock (this)
            {
                using (SqliteCommand command = new SqliteCommand(sql, connection))
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        // The name is built from the value's index, so the n-th value fills @pn.
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    }
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
