/*
 * Tests the relay server and its state rules by sending all trace output into a StringWriter and
 * counting regex matches in it. Each test uses its own port.
 */
using System.Net.Sockets;
using System.Text.RegularExpressions;

using AlvaTix.AuthFeedBus.Distributor;
using AlvaTix.Services;
using Xunit;

public class ServerTests
{
    readonly StringWriter log = new();

    /// <summary>
    /// ConsoleTraceListener takes Console.Out when it is created, so this must run before any
    /// server is built, and each test instance gets a fresh log.
    /// </summary>
    public ServerTests()
    {
        Console.SetOut(log);
    }

    int Count(string pattern)
    {
        // Locked because server threads write traces through Console.Out while the test reads the
        // log.
        lock (Console.Out) return Regex.Matches(log.ToString(), pattern).Count;
    }

    [Fact]
    public void ConsoleRunsTypedCommandsUntilInputEnds()
    {
        Console.SetIn(new StringReader("stop\nstart /port:9131\npause\nerror\npause\ninfo\nStart\n"));
        typeof(Server).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
        Assert.Equal(2, Count("now [PS]"));
        Assert.Equal(1, Count("refused|Exception"));
        Assert.Equal(1, Count("unknown command \"Start\""));
    }

    [Fact]
    public void LinesPassToTheOtherClientsUnlessPaused()
    {
        // Start, Pause, Stop, Start shows that Stop is allowed from Paused and that the port can
        // be reused.
        var host = new ManagedServer<Server>(new Server());
        host.Start(new[] { "/port:9132" });
        host.Pause();
        host.Stop();
        host.Start(new[] { "/port:9132" });
        var clients = Enumerable.Range(0, 3).Select(i => new TcpClient("localhost", 9132) { ReceiveTimeout = 5000 }).ToArray();
        SpinWait.SpinUntil(() => Count("connected") == 3, 5000);
        var readers = clients.Select(c => new StreamReader(c.GetStream())).ToArray();
        var writer = new StreamWriter(clients[0].GetStream()) { AutoFlush = true };

        writer.WriteLine("one");
        Assert.Equal("one", readers[1].ReadLine());
        Assert.Equal("one", readers[2].ReadLine());
        host.Pause();
        writer.WriteLine("dropped");
        // Gives the server time to read "dropped" while still paused. The next line reader 2 gets
        // is then "two", which proves that "dropped" was never sent.
        Thread.Sleep(500);
        host.Resume();
        writer.WriteLine("two");
        Assert.Equal("two", readers[2].ReadLine());
        host.Stop();
        // Stop closes every client, so the read ends the stream and returns null.
        Assert.Null(readers[0].ReadLine());
    }

    [Fact]
    public void CallsFromTheWrongStateAreRefused()
    {
        var server = new Server();
        server.Stop();
        server.Pause();
        server.Resume();
        server.Start(new[] { "/port:9133" });
        server.Start(new[] { "/port:9133" });
        server.Stop();
        // Stop, Pause and Resume are each refused while Stopped, and the second Start is refused
        // while Running, which makes 4.
        Assert.Equal(4, Count("refused"));
    }
}
