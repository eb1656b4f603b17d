/*
 * Holds one read-only capture of live data: map info, objects, flight state, messages, the map
 * image and endpoint health. Every value is set once in the constructor and has no setter. The
 * shared Empty instance and any snapshot built without health data use one default health list.
 */
using System.Collections.Generic;
using Avalonia.Media.Imaging;
using Brirebex.Core.Models;

namespace Brirebex.App.Models;

public sealed class LiveSnapshot
{
    /// <summary>
    /// Six endpoint entries, all NotChecked. The first three are marked required and the last three
    /// are not. This one shared list is used both by Empty and when a caller passes no health list.
    /// </summary>
    private static readonly IReadOnlyList<EndpointHealth> EmptyEndpointHealth =
    [
        new("map_info.json", true, EndpointHealthState.NotChecked, "not checked"),
        new("map_obj.json", true, EndpointHealthState.NotChecked, "not checked"),
        new("map.img", true, EndpointHealthState.NotChecked, "not checked"),
        new("state", false, EndpointHealthState.NotChecked, "not checked"),
        new("hudmsg", false, EndpointHealthState.NotChecked, "not checked"),
        new("gamechat", false, EndpointHealthState.NotChecked, "not checked")
    ];

    public LiveSnapshot(
        MapInfo mapInfo,
        IReadOnlyList<MapObject> objects,
        FlightState flightState,
        IReadOnlyList<BattleMessage> messages,
        Bitmap? mapImage,
        DateTimeOffset updatedAt,
        bool isGameRunning,
        string status,
        IReadOnlyList<EndpointHealth>? endpointHealth = null)
    {
        MapInfo = mapInfo;
        Objects = objects;
        FlightState = flightState;
        Messages = messages;
        MapImage = mapImage;
        UpdatedAt = updatedAt;
        IsGameRunning = isGameRunning;
        Status = status;
        // A null list falls back to the shared NotChecked list, so EndpointHealth is never null.
        EndpointHealth = endpointHealth ?? EmptyEndpointHealth;
    }

    public MapInfo MapInfo { get; }
    public IReadOnlyList<MapObject> Objects { get; }
    public FlightState FlightState { get; }
    public IReadOnlyList<BattleMessage> Messages { get; }
    public Bitmap? MapImage { get; }
    public DateTimeOffset UpdatedAt { get; }
    public bool IsGameRunning { get; }
    public string Status { get; }
    public IReadOnlyList<EndpointHealth> EndpointHealth { get; }

    /// <summary>
    /// Picks the first object flagged IsPlayer. If there is none, it takes the first aircraft, and
    /// if there are no aircraft either it returns null. The fallback may be an aircraft that is not
    /// flagged as the player.
    /// </summary>
    public MapObject? Player => Objects.FirstOrDefault(o => o.IsPlayer) ?? Objects.FirstOrDefault(o => o.IsAircraft);

    /// <summary>
    /// Starting value before any data arrives: empty collections, no image, DateTimeOffset.MinValue
    /// as the time, and IsGameRunning false.
    /// </summary>
    public static LiveSnapshot Empty { get; } = new(
        MapInfo.Empty,
        Array.Empty<MapObject>(),
        FlightState.Empty,
        Array.Empty<BattleMessage>(),
        null,
        DateTimeOffset.MinValue,
        false,
        "Waiting for War Thunder",
        EmptyEndpointHealth);
}
