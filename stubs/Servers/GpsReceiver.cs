// Stand-in for the device's GPS receiver, shared between programs as the device's GPS driver
// shares it: each program that connects gets the NMEA sentences of a track file, one a second,
// from the start of the track and round again.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StandIns
{
    public class GpsReceiver
    {
        private string[] track;
        private TcpListener listener;

        public GpsReceiver(string trackFile, int port)
        {
            track = File.ReadAllLines(trackFile);
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Run()
        {
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread stream = new Thread(Stream);
                stream.IsBackground = true;
                stream.Start(client);
            }
        }

        private void Stream(object state)
        {
            using (TcpClient client = (TcpClient)state)
            {
                try
                {
                    StreamWriter writer = new StreamWriter(client.GetStream());
                    for (int i = 0; ; i = (i + 1) % track.Length)
                    {
                        writer.Write(track[i] + "\r\n");
                        writer.Flush();
                        Thread.Sleep(1000);
                    }
                }
                catch (IOException)
                {
                    // The program disconnected.
                }
            }
        }
    }
}
