/*
 * Connects over TCP to the host:port given in the address attribute of /config/gps and reads NMEA
 * lines on a background thread. Only $GPRMC sentences are used. A valid fix raises PositionChanged
 * and then, while measuring, adds the haversine distance from the previous fix and raises
 * DistanceChanged with the running total. StatusChanged fires only when the status changes:
 * Initializing on Start, Searching on a sentence without a fix, Found on a fix, Off on Close. The
 * reader thread and the callers of the measuring methods share the distance state under
 * distanceLock.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml;

namespace Common
{
    /// <summary>
    /// Состояние приёмника, as MainFormAlt names it.
    /// </summary>
    public enum GPSStatus
    {
        Off = 0,
        Initializing = 1,
        Searching = 2,
        Found = 3
    }

    [Serializable]
    public class Position
    {
        /// <summary>
        /// Decimal degrees, negative for south and west.
        /// </summary>
        public double latitude;
        public double longitude;

        public Position(double latitude, double longitude)
        {
            this.latitude = latitude;
            this.longitude = longitude;
        }
    }

    public class PositionChangedEventArgs : EventArgs
    {
        public Position Position;
    }

    public class DistanceEventArgs : EventArgs
    {
        public double Distance;
    }

    public class GPSStatusEventArgs : EventArgs
    {
        public GPSStatus Status;
    }

    /// <summary>
    /// Reads the NMEA sentences of the receiver at the gps address of config.xml. A $GPRMC fix
    /// raises PositionChanged; while measuring, DistanceChanged carries the kilometres summed
    /// between successive fixes since StartMeasuringDistance.
    /// </summary>
    public class GPSProxy
    {
        /// <summary>
        /// Mean Earth radius, so every distance comes out in kilometres.
        /// </summary>
        private const double EarthRadiusKm = 6371.0;

        public event EventHandler<PositionChangedEventArgs> PositionChanged;
        public event EventHandler<DistanceEventArgs> DistanceChanged;
        public event EventHandler<GPSStatusEventArgs> StatusChanged;

        private NLog.Logger logger = NLog.LogManager.GetLogger("Common.GPSProxy");
        /// <summary>
        /// Connects again whenever the receiver is not there yet or the connection drops.
        /// </summary>
        private bool reconnect;
        /// <summary>
        /// Set by Close and read by the reader thread to stop its loops.
        /// </summary>
        private bool closed;
        private TcpClient connection;
        /// <summary>
        /// Starting at Off lets the first SetStatus(Initializing) fire.
        /// </summary>
        private GPSStatus status = GPSStatus.Off;
        private object distanceLock = new object();
        private bool measuring;
        private double distance;
        /// <summary>
        /// While null, the next fix only becomes the starting point and adds nothing.
        /// </summary>
        private Position lastFix;

        public GPSProxy(bool reconnect)
        {
            this.reconnect = reconnect;
        }

        public void Start()
        {
            SetStatus(GPSStatus.Initializing);
            Thread reader = new Thread(Read);
            // A background thread does not keep the process alive at exit.
            reader.IsBackground = true;
            reader.Start();
        }

        public void Close()
        {
            // Set before the connection is closed, so the read error that the close causes is not
            // logged and no reconnect follows.
            closed = true;
            if (connection != null)
            {
                connection.Close();
            }
            SetStatus(GPSStatus.Off);
        }

        public void StartMeasuringDistance()
        {
            lock (distanceLock)
            {
                measuring = true;
                distance = 0;
                // Clearing the previous fix makes the first fix after a restart add zero instead
                // of a jump from an old position.
                lastFix = null;
            }
        }

        public void StopMeasuringDistance()
        {
            lock (distanceLock)
            {
                measuring = false;
            }
        }

        private void Read()
        {
            XmlNode gpsNode = Configuration.GetInstance().SelectSingleNode("/config/gps");
            if (gpsNode == null)
            {
                logger.Error("No gps address in config.xml");
                return;
            }
            // Expects "host:port"; the part after the colon is parsed as the port.
            string[] address = gpsNode.Attributes["address"].Value.Split(':');
            do
            {
                try
                {
                    connection = new TcpClient(address[0], int.Parse(address[1]));
                    StreamReader nmea = new StreamReader(connection.GetStream());
                    string sentence;
                    // ReadLine returns null when the receiver closes the stream, which ends this
                    // connection's loop.
                    while (!closed && (sentence = nmea.ReadLine()) != null)
                    {
                        Parse(sentence);
                    }
                }
                catch (Exception exception)
                {
                    if (!closed)
                    {
                        logger.Debug("GPS receiver: {0}", exception.Message);
                    }
                }
                if (connection != null)
                {
                    connection.Close();
                }
                // Without reconnect the loop makes a single attempt; with it, attempts are a
                // second apart.
                if (reconnect && !closed)
                {
                    Thread.Sleep(1000);
                }
            } while (reconnect && !closed);
        }

        /// <summary>
        /// $GPRMC,time,A|V,ddmm.mmmm,N|S,dddmm.mmmm,E|W,...: 'A' is a fix, 'V' none yet.
        /// </summary>
        private void Parse(string sentence)
        {
            string[] fields = sentence.Split(',');
            // Seven fields guarantee that the indexes 2 to 6 used below exist.
            if (fields[0] != "$GPRMC" || fields.Length < 7)
            {
                return;
            }
            // Any status other than "A", such as 'V', means the receiver is still searching.
            if (fields[2] != "A")
            {
                SetStatus(GPSStatus.Searching);
                return;
            }
            SetStatus(GPSStatus.Found);
            Position position = new Position(
                Degrees(fields[3], fields[4] == "S"),
                Degrees(fields[5], fields[6] == "W"));

            PositionChangedEventArgs positionArgs = new PositionChangedEventArgs();
            positionArgs.Position = position;
            if (PositionChanged != null)
            {
                // Handlers run on the reader thread.
                PositionChanged(this, positionArgs);
            }

            DistanceEventArgs distanceArgs = null;
            // The sum and the reset in StartMeasuringDistance cannot interleave. The event is
            // raised after the lock is released.
            lock (distanceLock)
            {
                if (measuring)
                {
                    if (lastFix != null)
                    {
                        // For example, two fixes one degree of latitude apart add about 111.19 km
                        // (2π × 6371 / 360).
                        distance += Kilometres(lastFix, position);
                    }
                    lastFix = position;
                    distanceArgs = new DistanceEventArgs();
                    distanceArgs.Distance = distance;
                }
            }
            if (distanceArgs != null && DistanceChanged != null)
            {
                DistanceChanged(this, distanceArgs);
            }
        }

        private static double Degrees(string value, bool negative)
        {
            double raw = double.Parse(value, CultureInfo.InvariantCulture);
            // NMEA packs degrees and minutes as dddmm.mmmm. For example, "5530.5000" gives
            // floor(55.305) = 55 degrees plus 30.5 / 60 minutes, which is 55.508333.
            double degrees = Math.Floor(raw / 100);
            degrees += (raw - degrees * 100) / 60;
            return negative ? -degrees : degrees;
        }

        /// <summary>
        /// Great-circle distance (haversine).
        /// </summary>
        private static double Kilometres(Position from, Position to)
        {
            // Converts to radians, takes the haversine term a, then the central angle 2·asin(√a)
            // times the radius.
            double lat1 = from.latitude * Math.PI / 180, lat2 = to.latitude * Math.PI / 180;
            double dLat = lat2 - lat1, dLon = (to.longitude - from.longitude) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadiusKm * Math.Asin(Math.Sqrt(a));
        }

        private void SetStatus(GPSStatus newStatus)
        {
            // Repeated fixes keep the status Found without firing the event again.
            if (newStatus == status)
            {
                return;
            }
            status = newStatus;
            GPSStatusEventArgs args = new GPSStatusEventArgs();
            args.Status = newStatus;
            if (StatusChanged != null)
            {
                StatusChanged(this, args);
            }
        }
    }
}
