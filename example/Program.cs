// The start: plays Rhino's part for the Selvaza plug-in. It loads the plug-in, opens a sample
// model and reads the command line from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Rhino.UI;

namespace IxnoLin.Example;

public static class Program
{
    /// <summary>The plug-in's commands by English name, found and created as Rhino does.</summary>
    private static readonly Dictionary<string, Command> Commands = typeof(SelvazaPlugin).Assembly.GetTypes()
        .Where(t => t.IsSubclassOf(typeof(Command)) && !t.IsAbstract)
        .Select(t => (Command)Activator.CreateInstance(t))
        .ToDictionary(c => c.EnglishName, StringComparer.OrdinalIgnoreCase);

    [STAThread]
    public static int Main()
    {
        var plugin = new SelvazaPlugin();
        if (plugin.Load(out var message) != LoadReturnCode.Success)
        {
            Console.WriteLine("Selvaza failed to load: " + message);
            return 1;
        }
        RhinoDoc.ActiveDoc = SampleModel.Open();
        Console.WriteLine($"Opened {RhinoDoc.ActiveDoc.Name}. Commands: {string.Join(", ", Commands.Keys)}; a line starting with {{ is posted by the web page.");

        // This thread runs the UI's message loop; standard input is read on another one.
        var ui = new Control();
        _ = ui.Handle;
        new Thread(() =>
        {
            ReadCommandLine(ui);
            ui.BeginInvoke(new Action(Application.ExitThread));
        }) { IsBackground = true }.Start();
        Application.Run();
        return 0;
    }

    /// <summary>Handles each line of standard input on the UI thread until the input ends.</summary>
    public static void ReadCommandLine(Control ui)
    {
        string? line;
        while ((line = Console.ReadLine()) != null)
        {
            var input = line.Trim();
            ui.Invoke(new Action(() => Handle(input)));
        }
    }

    private static void Handle(string line)
    {
        try
        {
            if (line.StartsWith("{"))
            {
                var panel = Panels.GetPanel(typeof(SelvazaPanel).GUID);
                var browser = panel?.Controls.OfType<WebView2>().First().CoreWebView2;
                if (browser is null) Console.WriteLine("No Selvaza panel is open: run Selvaza first.");
                else browser.PostMessageFromPage(line);
            }
            else if (Commands.TryGetValue(line, out var command))
            {
                var result = command.Run(RhinoDoc.ActiveDoc);
                if (result != Result.Success) Console.WriteLine($"{command.EnglishName}: {result}");
            }
            else if (line.Length > 0)
            {
                Console.WriteLine("Unknown command: " + line);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error: {ex.Message}");
        }
    }
}
