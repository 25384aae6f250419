/*
 * Drives a server wrapped in ManagedServer from the console, starting it at once if command-line
 * arguments are given, then reading commands from standard input line by line. Each line is split
 * on spaces: the first word picks the action and the rest become arguments. Start, stop, pause and
 * resume go to the wrapper, while the level words set the trace switch of the wrapped server. End
 * of input stops the server and exits.
 */
using System;
using System.Linq;

using AlvaTix.AuthFeedBus.Distributor;
using AlvaTix.Services;

namespace AuthFeedBusDistributorConsole
{
    class Program
    {
        static void Main(string[] args)
        {
            // Tracing commands reach the wrapped Server instance through server.Server.
            var server = new ManagedServer<Server>(new Server());

            var usage = "Enter command: start /port:9124, stop, pause, resume, verbose, info, warning, error, off.";

            // Without arguments nothing is started until a start command is typed.
            if (args.Length > 0)
            {
                Console.WriteLine("Starting server with command line arguments");
                server.Start(args);
            }

            try
            {
                Console.WriteLine(usage);

                // The loop ends at the end of input, or when an exception escapes a command.
                while (true)
                {
                    var line = Console.ReadLine();
                    // ReadLine returns null at end of input, such as redirected input running out,
                    // so the server is stopped before leaving the loop.
                    if (line == null) { server.Stop(); break; }

                    // A blank or all-space line yields zero parts and is ignored.
                    var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length > 0)
                    {
                        var command = parts[0];
                        // For example, "start /port:8000" gives args = ["/port:8000"].
                        args = parts.Skip(1).ToArray();

                        switch (command)
                        {
                            case "start":
                                // A bare start falls back to port 9124, as the usage text states.
                                if (args.Length == 0) args = new[] { "/port:9124" };
                                server.Start(args);
                                break;
                            case "stop":
                                server.Stop();
                                break;
                            case "pause":
                                server.Pause();
                                break;
                            case "resume":
                                server.Resume();
                                break;
                            case "verbose":
                                server.Server.TraceSource.Switch.Level = System.Diagnostics.SourceLevels.Verbose;
                                break;
                            case "info":
                                server.Server.TraceSource.Switch.Level = System.Diagnostics.SourceLevels.Information;
                                break;
                            case "warning":
                                server.Server.TraceSource.Switch.Level = System.Diagnostics.SourceLevels.Warning;
                                break;
                            case "error":
                                server.Server.TraceSource.Switch.Level = System.Diagnostics.SourceLevels.Error;
                                break;
                            case "off":
                                server.Server.TraceSource.Switch.Level = System.Diagnostics.SourceLevels.Off;
                                break;
                            default:
                                // The whole line is echoed, not just the command word.
                                Console.WriteLine("error: unknown command \"{0}\"", line);
                                Console.WriteLine(usage);
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Main then returns without calling Stop.
                Console.WriteLine(e.ToString());
            }
        }
    }
}
