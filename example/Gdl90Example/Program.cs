/*
 * Runs a console listener: a UdpReceiver on the port from the first argument (4000 without one)
 * raises an event per message. The handler turns each message into one line through Describe,
 * which picks a typed message class or converter by the message id. If decoding fails, the line
 * shows the id and the exception text instead, and receiver errors go to standard error. Main then
 * blocks on a ManualResetEvent that the Ctrl-C handler sets, and closes the receiver only after
 * that.
 */
using System;
using System.Linq;
using System.Threading;
using Gdl90;
using Gdl90.Converters;

namespace Gdl90Example
{
    /// <summary>
    /// Listens for GDL 90 messages on a UDP port and prints one line for each.
    /// Usage: dotnet run --project example/Gdl90Example -- [port]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // A non-numeric argument makes int.Parse throw here, before any receiver is created.
            int port = args.Length > 0 ? int.Parse(args[0]) : 4000;     // 4000 is the GDL 90 port
            var receiver = new UdpReceiver(port);
            receiver.MessageReceivedEvent += (sender, e) =>
            {
                // Any exception while wrapping or converting the message is caught, so an
                // undecodable message still gives a line and the handler returns normally.
                try
                {
                    Console.WriteLine(Describe(e.Message));
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"{e.Message.MessageId}: cannot decode ({ex.Message})");
                }
            };
            receiver.ErrorEvent += (sender, e) => Console.Error.WriteLine($"Error: {e.Exception.Message}");

            var stop = new ManualResetEvent(false);
            // Setting Cancel keeps Ctrl-C from ending the process at once, so WaitOne returns and
            // Close still runs.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            Console.WriteLine($"Listening for GDL 90 on UDP port {port}; Ctrl-C stops.");
            stop.WaitOne();
            receiver.Close();
        }

        static string Describe(Message message)
        {
            switch (message.MessageId)
            {
                case Message.Id.Heartbeat:
                    var heartbeat = new HeartbeatMessage(message);
                    return $"Heartbeat: GPS position valid {heartbeat.GpsPositionValid}, UAT initialized {heartbeat.UatInitalized}, UTC OK {heartbeat.UtcOk}, time {heartbeat.Timestamp} s";
                case Message.Id.OwnshipReport:
                    var ownship = new OwnshipConverter(new OwnshipReportMessage(message));
                    return $"OwnshipReport: position {Show(ownship.Latitude, "F5")} {Show(ownship.Longitude, "F5")}, altitude {Show(ownship.BaroAltitude?.Feet)} ft, "
                        + $"speed {Show(ownship.HorizontalVelocity?.Knots)} kt, track {Show(ownship.Heading?.Degrees)} deg, vertical speed {Show(ownship.VerticalVelocity?.FeetPerMinute)} ft/min";
                case Message.Id.TrafficReport:
                    var traffic = new TrafficReportMessage(message);
                    // Traffic reports reuse the ownship converter for their latitude and
                    // longitude.
                    var position = new OwnshipConverter(traffic);
                    // X6 prints the address as six upper-case hex digits, and Trim drops the
                    // callsign's padding.
                    return $"TrafficReport: {traffic.Address:X6} {traffic.Callsign.Trim()} at {Show(position.Latitude, "F5")} {Show(position.Longitude, "F5")}";
                case Message.Id.OwnshipGeoAltitude:
                    var geoAltitude = new OwnshipGeoAltitudeConverter(new OwnshipGeoAltitudeMessage(message));
                    return $"OwnshipGeoAltitude: {geoAltitude.GnssAltitude.Feet:F0} ft, GVA {geoAltitude.GVA}";
                case Message.Id.Identification:
                    var identification = new IdentificationMessage(message);
                    return $"Identification: protocol {identification.ProtocolVersion}, devices {string.Join(", ", identification.DeviceIds.Select(d => $"{d} serial {d.SerialNumber}"))}";
                default:
                    // Other ids print only the enum name, or the number when the byte has no named
                    // member.
                    return message.MessageId.ToString();
            }
        }

        // A value that the report may mark as not available
        static string Show(double? value, string format = "F0")
        {
            // A null value prints n/a; otherwise the format applies in the current culture, so
            // 47.123456 with F5 prints 47.12346 and 1234.6 with the default F0 prints 1235.
            return value?.ToString(format) ?? "n/a";
        }
    }
}
