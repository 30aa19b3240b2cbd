// Stand-in for Rhino (a CAD host program that can't be had here): dockable panels, each shown
// docked in a window of its own.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Rhino.PlugIns;

namespace Rhino.UI;

public static class Panels
{
    private static readonly Dictionary<Guid, (Type Type, string Caption, Icon Icon)> Registered = new();
    private static readonly Dictionary<Guid, Form> Windows = new();

    public static void RegisterPanel(PlugIn plugIn, Type panelType, string caption, Icon icon) =>
        Registered[panelType.GUID] = (panelType, caption, icon);

    /// <summary>Creates the panel on the first call; later calls bring the same window forward.</summary>
    public static void OpenPanel(Guid panelId)
    {
        if (!Windows.TryGetValue(panelId, out var window) || window.IsDisposed)
        {
            var (type, caption, icon) = Registered[panelId];
            var panel = (Control)Activator.CreateInstance(type);
            panel.Dock = DockStyle.Fill;
            window = new Form { Text = caption, Icon = icon, Size = new Size(900, 700) };
            window.Controls.Add(panel);
            Windows[panelId] = window;
        }
        window.Show();
        window.Activate();
    }

    /// <summary>Host side: the open panel, or null.</summary>
    public static Control GetPanel(Guid panelId) =>
        Windows.TryGetValue(panelId, out var window) && !window.IsDisposed ? window.Controls[0] : null;
}
