// Stand-in for the controller (the target) that WatchView connects to: a plain simulation, not a
// rebuild of any controller.
using System;
using System.Threading;
using WtcpCommunicationLib.Com;

namespace SignalServer
{
    /// <summary>
    /// Starts the target stand-in: SignalServer [--port N] [--password P] [--target-id N].
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = Communication.DEFAULT_PORT;
            string password = null;
            uint target_id = 1;
            try
            {
                for (int i = 0; i < args.Length; i += 2)
                {
                    string value = args[i + 1];
                    switch (args[i])
                    {
                        case "--port":
                            port = ushort.Parse(value);
                            break;
                        case "--password":
                            password = value;
                            break;
                        case "--target-id":
                            target_id = uint.Parse(value);
                            break;
                        default:
                            throw new FormatException(args[i]);
                    }
                }
            }
            catch (Exception)
            {
                System.Console.Error.WriteLine("Usage: SignalServer [--port N] [--password P] [--target-id N]");
                return 1;
            }

            var server = new SignalServer(port, password, target_id);
            server.Start();
            System.Console.WriteLine($"SignalServer (target {target_id}) listening on 127.0.0.1:{server.Port}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
