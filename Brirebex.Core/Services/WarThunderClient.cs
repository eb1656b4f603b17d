/*
 * Provides an HTTP client for a local data endpoint. Every constructor leads to the HttpClient
 * constructor, which fills in a default loopback base address when none is set and throws if the
 * base address is not HTTP loopback. Map info, objects and the map image are fetched with calls
 * that let failures throw. State, HUD and chat go through TryGetStringAsync, which returns null
 * instead.
 */
using System.Net.Http;

namespace Brirebex.Core.Services;

public sealed class WarThunderClient : IWarThunderClient, IDisposable
{
    private readonly HttpClient _httpClient;
    private readonly bool _ownsClient;

    public WarThunderClient()
        : this(new Uri("http://127.0.0.1:8111/"))
    {
    }

    /// <summary>
    /// A client built here gets a 900 ms timeout and is disposed together with this instance.
    /// </summary>
    public WarThunderClient(Uri baseAddress)
        : this(new HttpClient
        {
            BaseAddress = baseAddress,
            Timeout = TimeSpan.FromMilliseconds(900)
        }, ownsClient: true)
    {
    }

    /// <summary>
    /// An injected client is disposed only when ownsClient is true. A null BaseAddress is set on
    /// the caller's own HttpClient instance before the loopback check runs.
    /// </summary>
    public WarThunderClient(HttpClient httpClient, bool ownsClient = false)
    {
        _httpClient = httpClient;
        _ownsClient = ownsClient;

        if (_httpClient.BaseAddress is null)
        {
            _httpClient.BaseAddress = new Uri("http://127.0.0.1:8111/");
        }

        LoopbackGuard.EnsureLoopbackHttp(_httpClient.BaseAddress, nameof(httpClient));
    }

    public Task<string> GetMapInfoAsync(CancellationToken cancellationToken)
        => _httpClient.GetStringAsync("map_info.json", cancellationToken);

    public Task<string> GetObjectsAsync(CancellationToken cancellationToken)
        => _httpClient.GetStringAsync("map_obj.json", cancellationToken);

    public Task<byte[]> GetMapImageAsync(CancellationToken cancellationToken)
        => _httpClient.GetByteArrayAsync("map.img", cancellationToken);

    public Task<string?> TryGetStateAsync(CancellationToken cancellationToken)
        => TryGetStringAsync("state", cancellationToken);

    public Task<string?> TryGetHudMessagesAsync(CancellationToken cancellationToken)
        => TryGetStringAsync("hudmsg", cancellationToken);

    public Task<string?> TryGetGameChatAsync(CancellationToken cancellationToken)
        => TryGetStringAsync("gamechat", cancellationToken);

    /// <summary>
    /// Returns null for a non-success status or a transport error, so a missing optional endpoint
    /// looks the same as an empty result.
    /// </summary>
    private async Task<string?> TryGetStringAsync(string path, CancellationToken cancellationToken)
    {
        try
        {
            using var response = await _httpClient.GetAsync(path, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (HttpRequestException)
        {
            return null;
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            return null;
        }
    }

    /// <summary>
    /// Leaves a caller-supplied client alone unless ownership was passed in.
    /// </summary>
    public void Dispose()
    {
        if (_ownsClient)
        {
            _httpClient.Dispose();
        }
    }
}
