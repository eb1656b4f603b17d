using Brirebex.App.Models;
using Brirebex.Core.Models;

namespace Brirebex.App.Services;

public sealed partial class LiveMapService
{
    /// <summary>
    /// Status texts published by the poll; UiText.FormatStatus translates them, together with the
    /// waiting text of LiveSnapshot.Empty.
    /// </summary>
    internal const string ConnectedStatus = "Connected";
    internal const string MapFeedUnavailableStatus = "Map feed unavailable";

    /// <summary>
    /// Reads every feed once and publishes one snapshot. The flight state is fetched first, since
    /// the objects are parsed with it, but its health entry keeps its place after map.img.
    /// </summary>
    private async Task PublishOnceAsync(CancellationToken cancellationToken)
    {
        try
        {
            var gameRunning = _processProbe.IsWarThunderRunning();
            var stateHealth = new List<EndpointHealth>();
            var stateJson = await ReadOptionalAsync("state", _client.TryGetStateAsync, stateHealth, cancellationToken).ConfigureAwait(false);
            var flightState = stateJson is null ? FlightState.Empty : FlightState.FromJson(stateJson);

            var health = new List<EndpointHealth>();
            var mapInfo = await ReadRequiredAsync(
                "map_info.json",
                async ct => MapInfo.FromJson(await _client.GetMapInfoAsync(ct).ConfigureAwait(false)),
                health,
                cancellationToken).ConfigureAwait(false);
            var objects = await ReadRequiredAsync(
                "map_obj.json",
                async ct => MapObject.FromJson(await _client.GetObjectsAsync(ct).ConfigureAwait(false), _tracker, flightState),
                health,
                cancellationToken).ConfigureAwait(false);
            var mapImage = await ReadRequiredAsync(
                "map.img",
                async ct => GetBitmap(await _client.GetMapImageAsync(ct).ConfigureAwait(false)),
                health,
                cancellationToken).ConfigureAwait(false);
            health.AddRange(stateHealth);

            if (mapInfo is null || objects is null || mapImage is null)
            {
                PublishFailure(gameRunning, health, gameRunning ? MapFeedUnavailableStatus : LiveSnapshot.Empty.Status);
                return;
            }

            var hudJson = await ReadOptionalAsync("hudmsg", _client.TryGetHudMessagesAsync, health, cancellationToken).ConfigureAwait(false);
            var chatJson = await ReadOptionalAsync("gamechat", _client.TryGetGameChatAsync, health, cancellationToken).ConfigureAwait(false);
            var messages = new[] { hudJson, chatJson }
                .Where(json => json is not null)
                .SelectMany(json => BattleMessage.FromJson(json!))
                .ToArray();

            SnapshotUpdated?.Invoke(
                this,
                new LiveSnapshot(
                    mapInfo,
                    objects,
                    flightState,
                    messages,
                    mapImage,
                    DateTimeOffset.Now,
                    gameRunning,
                    ConnectedStatus,
                    CompleteEndpointHealth(health)));
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {
            // Any other fault, such as a throwing listener, skips this tick only; the loop polls
            // again on the next one.
        }
    }
}
