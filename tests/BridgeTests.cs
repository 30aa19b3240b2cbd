/*
 * Drives the Selvaza panel through the example host. Each test opens the sample model, types
 * Selvaza, then types JSON lines that play the web page's messages. It checks the messages sent
 * back to the page and the link stored in the document. Payloads reduces each sent message to its
 * type and raw payload, so that whole exchanges compare as strings.
 */
using System.Linq;
using System.Text.Json;
using IxnoLin.Example;
using Microsoft.Web.WebView2.WinForms;
using Rhino;
using Xunit;

namespace IxnoLin.Tests;

/// <summary>The web page's messages, posted through the example into the open Selvaza panel.</summary>
public class BridgeTests
{
    private const string LinkKey = "Selvaza.LinkedBuildingVariantId";

    private static RhinoDoc OpenModel()
    {
        // Program.Handle runs commands on RhinoDoc.ActiveDoc, so each test swaps in a fresh model
        // before typing anything.
        var doc = RhinoDoc.ActiveDoc = SampleModel.Open();
        Host.Type("Selvaza");
        return doc;
    }

    /// <summary>
    /// For example, a REFRESH message whose payload is {"revision":1} becomes REFRESH
    /// {"revision":1}. A message lacking type or payload throws in GetProperty.
    /// </summary>
    private static string[] Payloads(string printed) =>
        Host.PageMessages(printed).Select(m => m.GetProperty("type").GetString() + " " + m.GetProperty("payload").GetRawText()).ToArray();

    [Fact]
    public void LoadedSendsTheInitialStateThenTheSelectionState()
    {
        var doc = OpenModel();
        Assert.Equal(new[]
        {
            "UPDATE_PARTIAL_STATE {\"isSyncing\":0,\"syncStateRevision\":1,\"reloadStateRevision\":0,\"bimSidebarIsOpen\":false}",
            "UPDATE_PARTIAL_STATE {\"selectedContext\":{\"name\":\"Sample.3dm\",\"id\":null},\"selectedBuildingVariantIds\":[]}"
        }, Payloads(Host.Type("{\"type\":\"LOADED\"}")));
        // The second message carries the selection state, and a model with an empty name is
        // reported as Untitled.
        doc.Name = "";
        Assert.Contains("\"name\":\"Untitled\"", Payloads(Host.Type("{\"type\":\"LOADED\"}"))[1]);
    }

    [Fact]
    public void LinkAndUnlinkStoreTheVariantInTheDocument()
    {
        var doc = OpenModel();
        Assert.Equal(new[] { "UPDATE_PARTIAL_STATE {\"selectedContext\":{\"name\":\"Sample.3dm\",\"id\":\"bv-1\"},\"selectedBuildingVariantIds\":[\"bv-1\"]}" },
            Payloads(Host.Type("{\"type\":\"LINK_BUILDING_VARIANT\",\"payload\":{\"id\":\"bv-1\"}}")));
        // The link lives in the document's string table under LinkKey, and unlinking deletes it,
        // so GetValue then gives null.
        Assert.Equal("bv-1", doc.Strings.GetValue(LinkKey));
        Assert.Equal(new[] { "UPDATE_PARTIAL_STATE {\"selectedContext\":{\"name\":\"Sample.3dm\",\"id\":null},\"selectedBuildingVariantIds\":[]}" },
            Payloads(Host.Type("{\"type\":\"UNLINK_BUILDING_VARIANT\"}")));
        Assert.Null(doc.Strings.GetValue(LinkKey));
    }

    [Fact]
    public void LinkWithABlankOrMissingIdLeavesTheLink()
    {
        var doc = OpenModel();
        doc.Strings.SetString(LinkKey, "bv-1");
        // The blank id is a single space. Neither line prints anything, and the preset link
        // survives.
        Assert.Empty(Host.Type("{\"type\":\"LINK_BUILDING_VARIANT\",\"payload\":{\"id\":\" \"}}", "{\"type\":\"LINK_BUILDING_VARIANT\"}"));
        Assert.Equal("bv-1", doc.Strings.GetValue(LinkKey));
    }

    [Fact]
    public void UploadPutsTheModelThenReportsSuccessAndRefreshes()
    {
        OpenModel();
        using var server = new TestServer(() => (200, ""));
        // Marks where the upload's output starts, so that the messages printed when the panel
        // opened are left out.
        int start = Host.Printed.Length;
        Host.Type($"{{\"type\":\"UPLOAD_BUILDING_VARIANT\",\"payload\":{{\"id\":\"bv-1\",\"putUrl\":\"{server.Url}bv-1\",\"token\":\"secret\"}}}}");
        // The upload finishes after Type returns, so the test waits for REFRESH before it reads
        // the server's requests.
        Host.WaitUntil(() => Host.Printed.Contains("REFRESH"));
        var put = server.Requests.Single();
        Assert.Equal(("PUT", "Bearer secret"), (put.Method, put.Authorization));
        // The sample model has four objects, one of them hidden, and the body lists three
        // elements.
        Assert.Equal(3, JsonDocument.Parse(put.Body).RootElement.GetProperty("elements").GetArrayLength());
        Assert.Equal(new[]
        {
            "UPDATE_PARTIAL_STATE {\"isSyncing\":true}",
            "UPDATE_PARTIAL_STATE {\"isSyncing\":false}",
            "UPDATE_PARTIAL_STATE {\"toast\":{\"message\":\"Synced 3 element(s) to Selvaza.\",\"type\":\"success\"}}",
            "REFRESH {\"revision\":1}"
        }, Payloads(Host.Printed.Substring(start)));

        // Once the browser has gone on to a page of another origin, that page can't have the model sent.
        var browser = Host.Panel()!.Controls.OfType<WebView2>().Single().CoreWebView2;
        var clientPage = browser.Source;
        // The stub sets Source before its GET fails, so the next message counts as posted from
        // this other origin.
        browser.Navigate("http://localhost:1/");
        Assert.Empty(Host.Type($"{{\"type\":\"UPLOAD_BUILDING_VARIANT\",\"payload\":{{\"id\":\"bv-1\",\"putUrl\":\"{server.Url}other\"}}}}"));
        // Restores the client page, because later tests share the same panel.
        browser.Navigate(clientPage);
    }

    [Fact]
    public void UploadWithoutAUrlEndsBusyWithAnErrorToast()
    {
        OpenModel();
        var sent = Host.PageMessages(Host.Type("{\"type\":\"UPLOAD_BUILDING_VARIANT\",\"payload\":{\"id\":\"bv-1\"}}"));
        // Busy is switched on and then off again before the error toast arrives.
        Assert.Equal(new[] { "{\"isSyncing\":true}", "{\"isSyncing\":false}" }, sent.Take(2).Select(m => m.GetProperty("payload").GetRawText()));
        var toast = sent.Last().GetProperty("payload").GetProperty("toast");
        Assert.Equal("error", toast.GetProperty("type").GetString());
        Assert.StartsWith("Sync failed: Missing upload URL", toast.GetProperty("message").GetString());
    }

    [Fact]
    public void QuantityMessagesAndMessagesWithoutATypeAreIgnored()
    {
        OpenModel();
        // The first two lines are quantity messages and the third has no type; none of them prints
        // anything.
        Assert.Empty(Host.Type("{\"type\":\"CREATE_QUANTITY_UNIT_MATERIAL\",\"payload\":{}}",
            "{\"type\":\"SYNC_ALL_QUANTITY_DERIVATIVE_SYSTEMS\"}", "{\"payload\":{\"id\":\"bv-2\"}}"));
    }
}
