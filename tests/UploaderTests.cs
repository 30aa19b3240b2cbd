/*
 * Checks Uploader.UploadAsync against a local TestServer. It sends a PUT with camel-case JSON,
 * adds the bearer header only for a token that is not blank, shortens long error bodies, and
 * refuses a blank URL.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using IxnoLin.Geometry;
using IxnoLin.Upload;
using Xunit;

namespace IxnoLin.Tests;

public class UploaderTests
{
    /// <summary>
    /// A single vertex with only X set, so the expected JSON below can be written out in full.
    /// </summary>
    private static readonly BuildingVariantData Data = new() { Vertices = { new BuildingVariantData.Vertex { X = 1.5 } } };

    [Fact]
    public async Task PutsTheJsonWithABearerTokenOnlyWhenGivenOne()
    {
        using var server = new TestServer(() => (200, ""));
        await Uploader.UploadAsync(Data, server.Url, "secret");
        // A token of only whitespace sends no Authorization header.
        await Uploader.UploadAsync(Data, server.Url, " ");
        Assert.Equal(("PUT", "Bearer secret", "application/json", "{\"colors\":[],\"vertices\":[{\"x\":1.5,\"y\":0,\"z\":0}],\"elements\":[]}"),
            server.Requests[0]);
        Assert.Null(server.Requests[1].Authorization);
    }

    [Fact]
    public async Task ErrorsCutTheAnswerTo500CharactersAndABlankUrlIsRefused()
    {
        // A 501-character body: the message keeps the first 500 characters and adds an ellipsis.
        using var server = new TestServer(() => (500, new string('a', 500) + "b"));
        var error = await Assert.ThrowsAsync<HttpRequestException>(() => Uploader.UploadAsync(Data, server.Url, ""));
        Assert.StartsWith("Upload failed (500 ", error.Message);
        Assert.EndsWith(": " + new string('a', 500) + "…", error.Message);
        // A blank URL is rejected with ArgumentException, not an HTTP error.
        await Assert.ThrowsAsync<ArgumentException>(() => Uploader.UploadAsync(Data, " ", ""));
    }
}
