// Stand-in for WebView2 (a browser that can't be had here): a plain Windows Forms control that
// draws no page. Scripts sent to the page are written to standard output.
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms;

public class WebView2 : Control
{
    public CoreWebView2 CoreWebView2 { get; private set; }

    public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

    public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
    {
        CoreWebView2 ??= new CoreWebView2(this, environment);
        return Task.CompletedTask;
    }

    public Task<string> ExecuteScriptAsync(string script)
    {
        Console.WriteLine("page <= " + script);
        return Task.FromResult("null");
    }

    /// <summary>Raised on the UI thread where the control has a handle.</summary>
    internal void OnNavigationCompleted(CoreWebView2NavigationCompletedEventArgs e)
    {
        if (IsHandleCreated)
            BeginInvoke(new Action(() => NavigationCompleted?.Invoke(this, e)));
        else
            NavigationCompleted?.Invoke(this, e);
    }
}
