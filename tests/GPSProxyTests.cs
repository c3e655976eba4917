/*
 * Drives a GPSProxy from a TcpListener on a free loopback port, writes NMEA RMC sentences to it,
 * and records the status codes, distances and position count the proxy raises. The constructor
 * points the config's gps address at the listener before Start. It then blocks on AcceptTcpClient
 * until the proxy connects, and only after that can sentences be sent. The status and distance
 * handlers lock their lists because the proxy's side fills them while the test reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A GPSProxy reading from a receiver of the test's own, at the gps address of config.xml.
    /// </summary>
    public class GPSProxyTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
        /// </summary>
        private TcpListener receiver = new TcpListener(IPAddress.Loopback, 0);
        private GPSProxy gps = new GPSProxy(true);
        private StreamWriter nmea;
        private List<int> statuses = new List<int>();
        private List<double> distances = new List<double>();
        private int positions;

        public GPSProxyTests()
        {
            receiver.Start();
            Configuration.GetInstance().SelectSingleNode("/config/gps/@address").Value = "localhost:" + ((IPEndPoint)receiver.LocalEndpoint).Port;
            gps.StatusChanged += (sender, e) => { lock (statuses) statuses.Add((int)e.Status); };
            gps.DistanceChanged += (sender, e) => { lock (distances) distances.Add(e.Distance); };
            gps.PositionChanged += (sender, e) => positions++;
            gps.Start();
            nmea = new StreamWriter(receiver.AcceptTcpClient().GetStream());
        }

        private void Send(params string[] sentences)
        {
            foreach (string sentence in sentences)
            {
                nmea.Write(sentence + "\r\n");
            }
            nmea.Flush();
        }

        private static string Fix(string latitude)
        {
            return "$GPRMC,120000.00,A," + latitude + ",N,03737.0000,E,0.0,0.0,141226,,,A*00";
        }

        [Fact]
        public void StatusFollowsTheReceiver()
        {
            // Two void (V) sentences then two valid (A) fixes are expected to raise status codes
            // 1, 2 and 3, and Close adds 0.
            Send("$GPRMC,120000.00,V,,,,,,,141226,,,N*00", "$GPRMC,120001.00,V,,,,,,,141226,,,N*00",
                Fix("5545.0000"), Fix("5545.0010"));
            Wait.Until(() => positions == 2);
            gps.Close();
            Assert.Equal(new[] { 1, 2, 3, 0 }, statuses);
        }

        [Fact]
        public void DistanceSumsTheFixesWhileMeasuring()
        {
            gps.StartMeasuringDistance();
            // One minute of latitude apart each: 1.853 km on the great circle.
            Send(Fix("5545.0000"), Fix("5546.0000"), Fix("5547.0000"));
            Wait.Until(() => positions == 3);
            // Two legs of about 1.853 km each give a running total near 3.706 km.
            Assert.InRange(distances[distances.Count - 1], 3.70, 3.71);

            gps.StopMeasuringDistance();
            int measured = distances.Count;
            Send(Fix("5548.0000"));
            Wait.Until(() => positions == 4);
            // After StopMeasuringDistance a further fix still raises PositionChanged but adds no
            // distance.
            Assert.Equal(measured, distances.Count);
        }

        public void Dispose()
        {
            gps.Close();
            receiver.Stop();
        }
    }
}
