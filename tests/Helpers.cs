using System;
using System.IO;
using System.Threading;
using System.Xml;
using Common;
using StandIns;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Wait
    {
        public static void Until(Func<bool> condition)
        {
            // Polls up to 200 times at 50 ms, about 10 seconds, then asserts the condition once
            // more so that a late success still passes.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// The outcome of a deferred: its value, or its error thrown.
        /// </summary>
        public static T Result<T>(Deferred<T> deferred)
        {
            T value = default(T);
            Exception error = null;
            deferred.Wait();
            // Wait returns once the outcome is set, so the callback runs at once and fills value
            // or error before the check.
            deferred.AddCallback(v => value = v, e => error = e);
            if (error != null)
            {
                throw error;
            }
            return value;
        }

        public static void Done(Deferred deferred)
        {
            Exception error = null;
            deferred.Wait();
            deferred.AddCallback(() => { }, e => error = e);
            if (error != null)
            {
                throw error;
            }
        }
    }

    /// <summary>
    /// The dispatch server stand-in at the address of config.xml, on a copy of its data file.
    /// </summary>
    public class DispatchFixture : IDisposable
    {
        public string DataFile = Path.Combine(Path.GetTempPath(), "dispatch-test.xml");
        public DispatchServer Server;

        public DispatchFixture()
        {
            Reset();
            Start();
        }

        /// <summary>
        /// Back to the shipped users and orders.
        /// </summary>
        public void Reset()
        {
            // Overwrites any earlier copy, so each Reset starts from the shipped data.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dispatch.xml"), DataFile, true);
        }

        public void Start()
        {
            Uri web = new Uri(Configuration.GetInstance().SelectSingleNode("/config/web/@server").Value);
            Server = new DispatchServer(DataFile, web.Port);
            // A background thread, so a server left running does not keep the test process alive.
            Thread serving = new Thread(Server.Run);
            serving.IsBackground = true;
            serving.Start();
        }

        /// <summary>
        /// Loads the file on each call, so it reflects the file as it is now rather than a cached
        /// copy.
        /// </summary>
        public XmlElement Order(int id)
        {
            XmlDocument data = new XmlDocument();
            data.Load(DataFile);
            return (XmlElement)data.SelectSingleNode("/dispatch/order[@id='" + id + "']");
        }

        public void Edit(Action<XmlDocument> change)
        {
            XmlDocument data = new XmlDocument();
            data.Load(DataFile);
            change(data);
            data.Save(DataFile);
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    /// <summary>
    /// Test classes marked with the "dispatch" collection share one DispatchFixture, and so one
    /// server, for the whole run.
    /// </summary>
    [CollectionDefinition("dispatch")]
    public class DispatchCollection : ICollectionFixture<DispatchFixture>
    {
    }
}
