/*
 * Queries the service for one line's measurements in a time window and prints them. The arguments
 * build a Selection with optional quinter requests and a config naming only the line.
 * HistoricalDataGetterTcpIp sends both to the endpoint and returns the archives. Each archive
 * prints as one info line followed by one line per returned quinter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using BigDataClientLib;

namespace HistoricalQuery
{
    /// <summary>
    /// The client library's example: asks the service for the measurements of a line in a time
    /// window and prints each one's info and the values of the requested quinters.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: HistoricalQuery <address:port> <line> <from> <until> [Mode,Instrument,InstrumentParam,Channel,Signal,Location ...]");
                return 1;
            }

            // Both dates are parsed with the invariant culture, so the same text gives the same
            // date on any machine; malformed text throws.
            Selection selection = new Selection
            {
                DateFrom = DateTime.Parse(args[2], CultureInfo.InvariantCulture),
                DateUntil = DateTime.Parse(args[3], CultureInfo.InvariantCulture),
            };
            // Each extra argument needs six comma-separated parts in the order of the usage text.
            // Fewer parts throw an index error, and extra parts are ignored.
            foreach (string[] q in args.Skip(4).Select(arg => arg.Split(',')))
                selection.QuinterRequests.Add(new QuinterRequest { Quinter = new Quinter(q[0], q[1], q[2], q[3], q[4], q[5]) });

            // Only Line is set here, so ClientId, connection string and archive folder stay null.
            SqlQueryConfig config = new SqlQueryConfig { Line = args[1] };
            HistoricalDataGetterTcpIp getter = new HistoricalDataGetterTcpIp(IPEndPoint.Parse(args[0]), config);
            List<Archive> archives = getter.GetData(selection);

            Console.WriteLine(archives.Count + " measurement(s)");
            foreach (Archive archive in archives)
            {
                MeasurementInfo info = archive.Info;
                Console.WriteLine($"{info.PkIdent} {info.TimeStamp:s} serial {info.Serial} result {info.Result} in {info.FilePath} at {info.FileOffset}");
                foreach (MasterValueClass mvc in archive.Data)
                    Console.WriteLine($"  {mvc.Clavis.QuinterText()} [{mvc.Unit}]: " + string.Join(" ", mvc.Values.Select(v => v.ToString(CultureInfo.InvariantCulture))));
            }
            return 0;
        }
    }
}
