/*
 * Hosts the web client in an embedded WebView2 browser inside a Rhino panel and runs a two-way
 * JSON message bridge with it. The constructor shows a logo splash and starts InitAsync, which
 * creates the browser environment, injects window.rhino.execute so page scripts can post messages,
 * subscribes OnWebMessageReceived, then navigates to the configured URL. Incoming messages are
 * parsed as {type, payload} and dispatched to link, unlink and upload handlers. Every reply goes
 * out through SendToJs as a call to window.fromRhino. The linked variant id lives in the active
 * document's string table, so it is kept per model.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using IxnoLin.Bridge;
using IxnoLin.Geometry;
using IxnoLin.Upload;
using Rhino;

namespace IxnoLin;

/// <summary>Main dockable panel. Hosts the Selvaza web UI in WebView2 and owns the bridge.</summary>
[System.Runtime.InteropServices.Guid(PanelId)]
public sealed class SelvazaPanel : UserControl
{
    /// <summary>
    /// Must match the Guid attribute on the class, because SelvazaCommand opens the panel by the
    /// type's GUID.
    /// </summary>
    public const string PanelId = "B7E6C2A1-3F4D-4E8A-9C1B-2D5E6F7A8B90";
    private readonly WebView2 _webView;
    private readonly Panel _splash;
    /// <summary>
    /// Set once the browser core exists; until then SendToJs drops every message.
    /// </summary>
    private bool _ready;
    private bool _initStarted;
    /// <summary>
    /// Parsed form of the navigated URL; while it is null, every incoming message is ignored.
    /// </summary>
    private Uri? _clientUri;

    public SelvazaPanel()
    {
        _webView = new WebView2 { Dock = DockStyle.Fill };
        Controls.Add(_webView);

        // Splash screen
        using (var logo = SelvazaResources.Logo())
        {
            // The scaled copy outlives the using block because the panel keeps it as its
            // background; only the original logo bitmap is disposed here.
            var scaled = new System.Drawing.Bitmap(logo, new System.Drawing.Size(160, 160));

            _splash = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = System.Drawing.Color.White,
                BackgroundImage = scaled,
                BackgroundImageLayout = ImageLayout.Center
            };
        }
        Controls.Add(_splash);
        // Added after the browser and brought to front, so it covers the browser until a
        // successful navigation hides it.
        _splash.BringToFront();

        // Not awaited because a constructor cannot await; InitAsync reports its own failures to
        // the command line and a message box.
        _ = InitAsync();
    }

    /// <summary>
    /// Document string key holding the linked building variant id; an absent or blank value means
    /// the model is unlinked.
    /// </summary>
    private const string LinkedVariantKey = "Selvaza.LinkedBuildingVariantId";

    private async Task InitAsync()
    {
        if (_initStarted) return;
        _initStarted = true;
        try
        {
            // Persist WebView2 user data under the user's local app data.
            var userDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var dataDir = System.IO.Path.Combine(userDataFolder, "IxnoLin", "WebView2");
            System.IO.Directory.CreateDirectory(dataDir);

            // Passing a user data folder keeps cookies and storage between Rhino sessions.
            var env = await CoreWebView2Environment.CreateAsync(null, dataDir);
            await _webView.EnsureCoreWebView2Async(env);

            var wv = _webView.CoreWebView2;
            // Registered before navigating, so the window.rhino shim exists in every page the
            // browser loads, before the page's own scripts run.
            await wv.AddScriptToExecuteOnDocumentCreatedAsync(
                "window.rhino = {\n" +
                "                          execute: function (msg) { window.chrome.webview.postMessage(msg); }\n" +
                "                       };");
            wv.WebMessageReceived += OnWebMessageReceived;

            // Hide splash screen after loaded
            _webView.NavigationCompleted += (_, e) =>
            {
                // A failed navigation leaves the splash covering the browser.
                if (e.IsSuccess)
                {
                    _splash.Visible = false;
                }
            };

            _ready = true;

            var url = SelvazaPlugin.Instance?.WebClientUrl ?? "https://app.buildsync.example";
            // A malformed URL leaves _clientUri null, which shuts the bridge, yet navigation is
            // still attempted.
            Uri.TryCreate(url, UriKind.Absolute, out _clientUri);
            wv.Navigate(url);
        }
        catch (Exception ex)
        {
            RhinoApp.WriteLine("Selvaza: WebView2 init failed - " + ex.Message);
            MessageBox.Show(
                "Selvaza couldn't start the embedded browser:\n\n" + ex.Message +
                "\n\nEnsure the Microsoft Edge WebView2 Runtime is installed.",
                "CyteLix", MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    // ---------------------------------------------------------------- bridge in
    private void OnWebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        try
        {
            // Only pages from the web client's own origin drive the bridge; a message from a page the
            // browser has navigated on to elsewhere is ignored.
            if (_clientUri is null || !Uri.TryCreate(e.Source, UriKind.Absolute, out var source)
                || Uri.Compare(source, _clientUri, UriComponents.SchemeAndServer, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) != 0) return;
            // A message posted as a plain string arrives as a JSON string root; TryGetProperty
            // then throws on the non-object root, and the exception lands in the catch below.
            using var doc = JsonDocument.Parse(e.WebMessageAsJson);
            var root = doc.RootElement;
            if (!root.TryGetProperty("type", out var t)) return;
            var type = t.GetString() ?? "";
            // A missing payload leaves a default element whose ValueKind is Undefined; the
            // handlers check for Object before reading properties.
            root.TryGetProperty("payload", out var payload);

            switch (type)
            {
                // Pushes the base UI state first, then the link state of the active document.
                case CadProtocol.Js2Cad.Loaded:
                    // The frontend asks Rhino to prime the UI — re-send state.
                    SendToJs(CadProtocol.Cad2Js.UpdatePartialState, new
                    {
                        isSyncing = 0,
                        syncStateRevision = 1,
                        reloadStateRevision = 0,
                        bimSidebarIsOpen = false
                    });
                    PushSelectionState();
                    break;
                // HandleUpload returns to this switch at its first await, and it catches its own
                // exceptions, so the catch here never sees upload failures.
                case CadProtocol.Js2Cad.UploadBuildingVariant:   HandleUpload(payload); break;
                case CadProtocol.Js2Cad.LinkBuildingVariant:     HandleLink(payload); break;
                case CadProtocol.Js2Cad.UnlinkBuildingVariant:   HandleUnlink();     break;
                case CadProtocol.Js2Cad.CreateQuantityUnitMaterial:
                    break;
                case CadProtocol.Js2Cad.SyncAllQuantityDerivativeSystems:
                    break;
            }
        }
        catch (Exception ex)
        {
            RhinoApp.WriteLine("Selvaza: bad bridge message - " + ex.Message);
        }
    }

    // ---------------------------------------------------------------- handlers
    private void HandleLink(JsonElement payload)
    {
        // A non-object payload, a missing id or a null id all become an empty string, which the
        // check below rejects.
        var id = (payload.ValueKind == JsonValueKind.Object && payload.TryGetProperty("id", out var p))
                 ? (p.GetString() ?? "") : "";
        var doc = RhinoDoc.ActiveDoc;
        if (doc is null || string.IsNullOrWhiteSpace(id)) return;

        // Overwrites any earlier link, so a document holds at most one variant id.
        doc.Strings.SetString(LinkedVariantKey, id);
        RhinoApp.WriteLine($"Selvaza: linked this model to building variant {id}.");
        PushSelectionState();
    }

    private void HandleUnlink()
    {
        var doc = RhinoDoc.ActiveDoc;
        if (doc is null) return;
        doc.Strings.Delete(LinkedVariantKey);
        RhinoApp.WriteLine("Selvaza: unlinked this model.");
        PushSelectionState();
    }

    private void PushSelectionState()
    {
        var doc = RhinoDoc.ActiveDoc;
        if (doc is null) return;
        var currentId = doc.Strings.GetValue(LinkedVariantKey);
        var linked = !string.IsNullOrWhiteSpace(currentId);
        // For example, a document with no name is reported as Untitled.
        var name = string.IsNullOrWhiteSpace(doc.Name) ? "Untitled" : doc.Name;

        // The id is sent both as selectedContext.id and as a one-element
        // selectedBuildingVariantIds array; an unlinked model sends null and an empty array.
        SendToJs(CadProtocol.Cad2Js.UpdatePartialState, new
        {
            selectedContext = new
            {
                name,
                id = linked ? currentId : null
            },
            selectedBuildingVariantIds = linked ? new[] { currentId } : Array.Empty<string>()
        });
    }

    private async void HandleUpload(JsonElement payload)
    {
        // Each field falls back to an empty string; a blank putUrl makes Uploader throw, which
        // reaches the catch below and shows as a Sync failed toast.
        string id = payload.ValueKind == JsonValueKind.Object && payload.TryGetProperty("id", out var idProperty) ? (idProperty.GetString() ?? "") : "";
        string putUrl = payload.ValueKind == JsonValueKind.Object && payload.TryGetProperty("putUrl", out var putUrlProperty) ? (putUrlProperty.GetString() ?? "") : "";
        string token = payload.ValueKind == JsonValueKind.Object && payload.TryGetProperty("token", out var tokenProperty) ? (tokenProperty.GetString() ?? "") : "";

        var doc = RhinoDoc.ActiveDoc;
        if (doc is null) { Notify("No active Rhino document to sync.", true); return; }

        // Busy is set before extraction, so the web UI shows syncing during both extraction and
        // upload; both exit paths clear it before the toast is sent.
        SetBusy(true);
        try
        {
            var result = ModelExtractor.Extract(doc);
            RhinoApp.WriteLine($"Selvaza: syncing {result.ElementCount} element(s), {result.TriangleCount} triangle(s), {result.Skipped} skipped.");

            await Uploader.UploadAsync(result.Data, putUrl, token);

            SetBusy(false);
            Notify($"Synced {result.ElementCount} element(s) to Selvaza.", false);
            SendToJs(CadProtocol.Cad2Js.Refresh, new { revision = 1 });
        }
        catch (Exception ex)
        {
            SetBusy(false);
            RhinoApp.WriteLine("Selvaza: sync failed - " + ex.Message);
            Notify("Sync failed: " + ex.Message, true);
        }
    }

    // ---------------------------------------------------------------- bridge out
    private void SetBusy(bool busy) =>
        SendToJs(CadProtocol.Cad2Js.UpdatePartialState, new { isSyncing = busy });

    /// <summary>
    /// Errors and successes share one toast shape, and only the type string differs.
    /// </summary>
    private void Notify(string message, bool isError) =>
        SendToJs(CadProtocol.Cad2Js.UpdatePartialState, new { toast = new { message, type = isError ? "error" : "success" } });

    /// <summary>Send {type,payload} to the web app's window.fromRhino, marshalling to the UI thread.</summary>
    private void SendToJs(string type, object payload)
    {
        if (!_ready) return;
        // The serialized object is pasted directly into the script text as a JavaScript object
        // literal, with its string values escaped by the serializer.
        var msg = JsonSerializer.Serialize(new { type, payload });
        // WebView2 calls must run on the thread that owns the control; BeginInvoke queues the call
        // there without blocking the caller.
        if (_webView.InvokeRequired)
            _webView.BeginInvoke(new Action(() => _webView.ExecuteScriptAsync("window.fromRhino && window.fromRhino(" + msg + ")")));
        else
            _webView.ExecuteScriptAsync("window.fromRhino && window.fromRhino(" + msg + ")");
    }
}
