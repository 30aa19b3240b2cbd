// Stand-in for WebView2 (a browser that can't be had here): there is no page and no script
// engine. Navigate fetches the URL with an HTTP GET, and PostMessageFromPage plays the page.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core;

public sealed class CoreWebView2Environment
{
    private CoreWebView2Environment(string userDataFolder) => UserDataFolder = userDataFolder;

    public string UserDataFolder { get; }

    public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null) =>
        Task.FromResult(new CoreWebView2Environment(userDataFolder));
}

public sealed class CoreWebView2NavigationCompletedEventArgs : EventArgs
{
    internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess) => IsSuccess = isSuccess;
    public bool IsSuccess { get; }
}

public sealed class CoreWebView2WebMessageReceivedEventArgs : EventArgs
{
    internal CoreWebView2WebMessageReceivedEventArgs(string source, string json) => (Source, WebMessageAsJson) = (source, json);
    /// <summary>The URI of the page that posted the message.</summary>
    public string Source { get; }
    public string WebMessageAsJson { get; }
}

public sealed class CoreWebView2
{
    private static readonly HttpClient Http = new();
    private readonly WinForms.WebView2 _control;
    private readonly List<string> _documentCreatedScripts = new();

    internal CoreWebView2(WinForms.WebView2 control, CoreWebView2Environment environment)
    {
        _control = control;
        Environment = environment;
    }

    public CoreWebView2Environment Environment { get; }
    /// <summary>The URI of the current page: the last one navigated to.</summary>
    public string Source { get; private set; } = "about:blank";
    /// <summary>The scripts kept for every page; none runs here.</summary>
    public IReadOnlyList<string> DocumentCreatedScripts => _documentCreatedScripts;

    public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

    public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
    {
        _documentCreatedScripts.Add(javaScript);
        return Task.FromResult(_documentCreatedScripts.Count.ToString());
    }

    /// <summary>Succeeds when the GET is answered with a 2xx status.</summary>
    public async void Navigate(string uri)
    {
        Source = uri;
        bool isSuccess;
        try
        {
            using var response = await Http.GetAsync(uri).ConfigureAwait(false);
            isSuccess = response.IsSuccessStatusCode;
        }
        catch (Exception)
        {
            isSuccess = false;
        }
        _control.OnNavigationCompleted(new CoreWebView2NavigationCompletedEventArgs(isSuccess));
    }

    /// <summary>Page side: what the current page's window.chrome.webview.postMessage does.</summary>
    public void PostMessageFromPage(string json) =>
        WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(Source, json));
}
