/*
 * Abstracts the game's data source. Map info, objects, state, HUD messages and chat come back as
 * raw strings, the map image as bytes, and each Try method's result may be null.
 */
namespace Brirebex.Core.Services;

public interface IWarThunderClient
{
    Task<string> GetMapInfoAsync(CancellationToken cancellationToken);
    Task<string> GetObjectsAsync(CancellationToken cancellationToken);
    Task<byte[]> GetMapImageAsync(CancellationToken cancellationToken);
    Task<string?> TryGetStateAsync(CancellationToken cancellationToken);
    Task<string?> TryGetHudMessagesAsync(CancellationToken cancellationToken);
    Task<string?> TryGetGameChatAsync(CancellationToken cancellationToken);
}
