/*
 * Stands in for Rhino for the plug-in tests. A static constructor runs once per test process
 * before any member is used. It gives settings a fresh folder, captures standard output, loads the
 * plug-in, and starts a UI thread with its own message loop. Type feeds lines into the example's
 * command line and returns only the output written meanwhile, which is why parallel runs are
 * turned off. TestServer picks a free loopback port, records every request, then sends the status
 * and body from the callback it was given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using IxnoLin.Example;
using Rhino.PlugIns;
using Rhino.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxnoLin.Tests;

/// <summary>Plays Rhino's part as the example does: the plug-in loaded once, a UI thread of its own,
/// standard output captured, settings kept in a folder of the tests' own.</summary>
internal static class Host
{
    private static readonly StringWriter Output = new();
    /// <summary>
    /// Tests read the captured output while the UI thread or plug-in may be writing to it, so all
    /// writes go through a synchronized wrapper.
    /// </summary>
    private static readonly TextWriter SyncOutput = TextWriter.Synchronized(Output);
    public static readonly LoadReturnCode LoadResult;
    public static readonly Control Ui;

    static Host()
    {
        // A new GUID folder for each run means stored settings, such as the web client URL, start
        // empty. It has to be set before Load so the plug-in reads from it.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "selvaza-tests-" + Guid.NewGuid()));
        Console.SetOut(SyncOutput);
        LoadResult = new SelvazaPlugin().Load(out _);
        Control ui = null!;
        using var ready = new ManualResetEventSlim();
        new Thread(() =>
        {
            ui = new Control();
            // Reading Handle creates the window handle on this thread, so later Invoke calls from
            // test threads are routed here.
            _ = ui.Handle;
            ready.Set();
            // Application.Run keeps pumping messages until the process ends. The thread is a
            // background thread so it does not keep the test run alive.
            Application.Run();
        }) { IsBackground = true }.Start();
        ready.Wait();
        Ui = ui;
    }

    public static string Printed { get { lock (SyncOutput) return Output.ToString(); } }

    /// <summary>Types the lines into the example's command line; returns what was printed meanwhile.</summary>
    public static string Type(params string[] lines)
    {
        // Output piles up across tests, so the offset taken before typing lets Substring return
        // only this command's output.
        int start = Printed.Length;
        // The trailing newline ends the last line, so it is read as a full input line.
        Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
        Program.ReadCommandLine(Ui);
        return Printed.Substring(start);
    }

    /// <summary>
    /// Invoke blocks until the work has run on the UI thread and returns it as object, hence the
    /// cast.
    /// </summary>
    public static T OnUi<T>(Func<T> work) => (T)Ui.Invoke(work);

    /// <summary>
    /// Returns null while no panel has been created.
    /// </summary>
    public static SelvazaPanel? Panel() => OnUi(() => Panels.GetPanel(typeof(SelvazaPanel).GUID) as SelvazaPanel);

    /// <summary>The JSON payloads that the page received, in order.</summary>
    public static List<JsonElement> PageMessages(string printed) => printed
        .Split('\n')
        .Where(l => l.StartsWith("page <= "))
        .Select(l => JsonDocument.Parse(l.Substring(l.IndexOf("fromRhino(") + "fromRhino(".Length).TrimEnd(')', '\r')).RootElement)
        .ToList();

    public static void WaitUntil(Func<bool> condition)
    {
        // Polls up to 200 times at 50 ms, about 10 seconds, then asserts once more so a timeout
        // fails with a message.
        for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
        Assert.True(condition(), "timed out");
    }
}

/// <summary>An HTTP server on 127.0.0.1 that records each request and answers as told.</summary>
internal sealed class TestServer : IDisposable
{
    private readonly HttpListener _listener = new();
    public readonly List<(string Method, string? Authorization, string? ContentType, string Body)> Requests = new();

    public TestServer(Func<(int Status, string Body)> answer)
    {
        // Binding to port 0 lets the system pick a free port. The probe is stopped so that
        // HttpListener can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _listener.Prefixes.Add(Url);
        _listener.Start();
        Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                using (var reader = new StreamReader(context.Request.InputStream))
                    lock (Requests)
                        Requests.Add((context.Request.HttpMethod, context.Request.Headers["Authorization"],
                            context.Request.ContentType, reader.ReadToEnd()));
                // The answer callback runs only after the request is recorded. A callback that
                // blocks therefore lets a test inspect the request, or the client's state, before
                // the reply is sent.
                var (status, body) = answer();
                context.Response.StatusCode = status;
                // Disposing the writer closes the output stream, which finishes the response.
                using (var writer = new StreamWriter(context.Response.OutputStream)) writer.Write(body);
            }
        });
    }

    public string Url { get; }

    public void Dispose() => _listener.Close();
}
