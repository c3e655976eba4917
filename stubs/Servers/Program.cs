// Starts one of the stand-ins: "dispatch DATAFILE PORT" or "gps TRACKFILE PORT".
namespace StandIns
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args[0] == "dispatch")
            {
                new DispatchServer(args[1], int.Parse(args[2])).Run();
            }
            else
            {
                new GpsReceiver(args[1], int.Parse(args[2])).Run();
            }
        }
    }
}
