/*
 * Drives the plug-in through Host's simulated command line and checks the results. The tests cover
 * loading, the single Selvaza panel window, storing the URL, tagging objects with user text, and
 * the panel's browser start-up. Tests share Host's loaded plug-in and UI thread, so panel and
 * setting state carries over from one test to the next.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using IxnoLin.Example;
using IxnoLin.Geometry;
using Microsoft.Web.WebView2.WinForms;
using Rhino;
using Rhino.DocObjects;
using Rhino.PlugIns;
using Xunit;

namespace IxnoLin.Tests;

public class PluginTests
{
    [Fact]
    public void LoadRegistersThePanelWithItsIcon()
    {
        Assert.Equal(LoadReturnCode.Success, Host.LoadResult);
        Host.Type("Selvaza");
        // The panel is hosted in a form, which carries the "Selvaza" title and a 16-pixel icon.
        var window = Host.OnUi(() => Host.Panel()!.FindForm());
        Assert.Equal("Selvaza", window.Text);
        Assert.Equal(16, window.Icon.Width);
    }

    [Fact]
    public void SelvazaAgainBringsTheSamePanelForward()
    {
        Host.Type("Selvaza");
        var first = Host.Panel();
        Host.Type("Selvaza");
        Assert.Same(first, Host.Panel());
        // Running the command a second time must not open a second window.
        Assert.Equal(1, Host.OnUi(() => Application.OpenForms.Cast<Form>().Count(f => f.Text == "Selvaza")));
    }

    [Fact]
    public void SelvazaUrlStoresATrimmedUrlAndEnterKeepsIt()
    {
        Host.Type("SelvazaUrl", "  http://127.0.0.1:9/app  ");
        // The value is read back through a new plug-in instance, and the surrounding spaces are
        // gone.
        Assert.Equal("http://127.0.0.1:9/app", new SelvazaPlugin().WebClientUrl);
        // An empty reply keeps the URL that is already stored.
        Host.Type("SelvazaUrl", "");
        Assert.Equal("http://127.0.0.1:9/app", SelvazaPlugin.Instance!.WebClientUrl);
    }

    [Fact]
    public void SelvazaTagTagsThePickedObjects()
    {
        var doc = RhinoDoc.ActiveDoc = SampleModel.Open();
        Assert.Contains("tagged 2 object(s) as \"Steel\"", Host.Type("SelvazaTag", "Core Canopy", "  Steel "));
        // The objects come in document order: Core, Canopy, then the column, which was not picked.
        Assert.Equal(new[] { "Steel", "Steel", null },
            doc.Objects.GetObjectList(new ObjectEnumeratorSettings()).Select(o => o.Attributes.GetUserString(ModelExtractor.UserTextKey)));
    }

    [Fact]
    public void SelvazaTagClearsOnABlankNameAndCancelsWhenNothingIsPicked()
    {
        var doc = RhinoDoc.ActiveDoc = SampleModel.Open();
        // Core is first tagged "Steel" and then re-tagged with a blank name, which removes the
        // user text.
        Assert.Contains("cleared tag on 1 object(s).", Host.Type("SelvazaTag", "Core", "Steel", "SelvazaTag", "Core", "  "));
        // "Nobody" matches no object, so the command cancels without tagging anything.
        Assert.Contains("SelvazaTag: Cancel", Host.Type("SelvazaTag", "Nobody"));
        Assert.All(doc.Objects.GetObjectList(new ObjectEnumeratorSettings()), o => Assert.Null(o.Attributes.GetUserString(ModelExtractor.UserTextKey)));
    }

    [Theory]
    [InlineData(200, false)]
    [InlineData(404, true)]
    public void PanelStartsTheBrowserAndHidesTheSplashOnlyAfterASuccessfulNavigation(int status, bool splashStays)
    {
        using var answer = new ManualResetEventSlim();
        // The server holds its reply for up to 10 s, until answer is set, so the splash can be
        // checked while navigation is still pending.
        using var server = new TestServer(() => { answer.Wait(10000); return (status, "<html></html>"); });
        SelvazaPlugin.Instance!.WebClientUrl = server.Url;
        // Any panel left by an earlier test is closed, so "Selvaza" builds a new one that uses
        // this server's URL.
        Host.OnUi(() => { Host.Panel()?.FindForm().Close(); return 0; });
        Host.Type("Selvaza");
        var panel = Host.Panel()!;
        var webView = panel.Controls.OfType<WebView2>().Single();
        var splash = panel.Controls.OfType<System.Windows.Forms.Panel>().Single();
        using var navigated = new ManualResetEventSlim();
        Host.OnUi(() => { webView.NavigationCompleted += (_, _) => navigated.Set(); return 0; });

        Assert.True(Host.OnUi(() => splash.Visible && splash.BackgroundImage != null));
        var browser = webView.CoreWebView2;
        Assert.True(Directory.Exists(browser.Environment.UserDataFolder));
        Assert.EndsWith(Path.Combine("IxnoLin", "WebView2"), browser.Environment.UserDataFolder);
        // The page gets a window.rhino bridge that posts messages to the host through WebView2.
        Assert.Contains(browser.DocumentCreatedScripts, s => s.Contains("window.rhino") && s.Contains("window.chrome.webview.postMessage(msg)"));
        answer.Set();
        Assert.True(navigated.Wait(10000));
        Assert.Equal("GET", server.Requests.Single().Method);
        // After a 200 the splash is hidden, and after a 404 it stays visible.
        Assert.Equal(splashStays, Host.OnUi(() => splash.Visible));
    }
}
