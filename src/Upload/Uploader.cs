/*
 * Sends a BuildingVariantData as a UTF-8 JSON body in one HTTP PUT to the URL supplied by the web
 * client, adding a Bearer header only when a token is given. A non-success status becomes an
 * HttpRequestException carrying the status code and up to 500 characters of the response body, and
 * SelvazaPanel shows that message in its failure toast.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using IxnoLin.Geometry;

namespace IxnoLin.Upload;

/// <summary>
/// Serializes the triangle-mesh data as JSON and PUTs it to the pre-signed upload url.
/// </summary>
public static class Uploader
{
    /// <summary>
    /// Shared by all uploads; a request running longer than five minutes is cancelled with an
    /// exception.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(5) };
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        // Never omit the declared keys.
        DefaultIgnoreCondition = JsonIgnoreCondition.Never
    };

    public static async Task UploadAsync(BuildingVariantData data, string putUrl, string token,
                                         CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(putUrl))
            throw new ArgumentException("Missing upload URL", nameof(putUrl));

        var json = JsonSerializer.SerializeToUtf8Bytes(data, JsonOptions);

        using var request = new HttpRequestMessage(HttpMethod.Put, putUrl)
        {
            Content = new ByteArrayContent(json)
        };

        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        if (!string.IsNullOrWhiteSpace(token))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        using var response = await Http.SendAsync(request, ct).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            throw new HttpRequestException(
                $"Upload failed ({(int)response.StatusCode} {response.ReasonPhrase}): {Truncate(body, 500)}");
        }
    }

    private static string Truncate(string s, int max) =>
        !string.IsNullOrEmpty(s) && s.Length > max ? s.Substring(0, max) + "…" : s;
}
