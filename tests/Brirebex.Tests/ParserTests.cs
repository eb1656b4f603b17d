/*
 * Unit checks for the Core parsers and helpers, each fed small inline JSON: how map objects are
 * classified, which keys win for position and heading, where Mach comes from, how bounds, flight
 * state and messages are read, how points project, and which URIs pass as local plain HTTP.
 * Failure modes are pinned too: MapInfo throws, while FlightState and BattleMessage fall back to
 * empty.
 */
using Brirebex.Core.Geometry;
using Brirebex.Core.Models;
using Brirebex.Core.Services;

namespace Brirebex.Tests;

public sealed class ParserTests
{
    /// <summary>
    /// Parses a single object with a fresh tracker, so no earlier sighting can affect its Mach or
    /// id.
    /// </summary>
    private static MapObject One(string json, FlightState? state = null) =>
        Assert.Single(MapObject.FromJson($"[{json}]", new ObjectTracker(), state));

    [Fact]
    public void MapObject_ClassifiesByKeywordOrderThenColour()
    {
        // Keywords come before team words: "player" wins over "enemy squad", "squad" over "enemy",
        // and "enemy" over "ally" in the same team text.
        Assert.Equal(MapObjectKind.Player, One("""{"icon":"player","team":"enemy squad"}""").Kind);
        Assert.Equal(MapObjectKind.Squad, One("""{"name":"squad","team":"enemy"}""").Kind);
        Assert.Equal(MapObjectKind.Enemy, One("""{"team":"enemy ally"}""").Kind);
        Assert.Equal(MapObjectKind.Unknown, One("""{"name":"Town","type":"structure"}""").Kind);
        Assert.Equal(MapObjectKind.Player, One("""{"name":"Own plane","team":"enemy"}""").Kind);
        // The defending_point type yields Ally before colour is looked at, so its red colour is
        // ignored.
        Assert.Equal(MapObjectKind.Ally, One("""{"type":"defending_point","color":"#ff0000"}""").Kind);
        Assert.Equal(MapObjectKind.Objective, One("""{"type":"capture_zone"}""").Kind);
        // Colour is the last resort, trimmed and read without regard to case; the short "#fff"
        // form and the non-hex "#gg0000" give Unknown.
        Assert.Equal(MapObjectKind.Enemy, One("""{"type":"tank","color":" #E02020 "}""").Kind);
        Assert.Equal(MapObjectKind.Ally, One("""{"type":"tank","color":"#3080c0"}""").Kind);
        Assert.Equal(MapObjectKind.Player, One("""{"type":"tank","color":"#f0d040"}""").Kind);
        Assert.Equal(MapObjectKind.Unknown, One("""{"type":"tank","color":"#fff"}""").Kind);
        Assert.Equal(MapObjectKind.Unknown, One("""{"type":"tank","color":"#gg0000"}""").Kind);

        var bombingPoint = One("""{"type":"bombing_point"}""");
        Assert.True(bombingPoint.IsEnemyBombingPoint && bombingPoint.IsObjective && !bombingPoint.IsAircraft);
        Assert.False(One("""{"icon":"player","type":"bombing_point"}""").IsEnemyBombingPoint);
    }

    [Fact]
    public void MapObject_ReadsFlatKeysBeforeArrays_HeadingsAndIds()
    {
        // A flat "x" string with a comma decimal beats pos[0], while y falls back to pos[1]; flat
        // dx likewise beats dir[0] and dy comes from dir[1]. A direction vector alone gives no
        // heading.
        var obj = One("""{"x":"0,25","pos":[0.9,0.8],"dir":[1,0],"dx":0.5}""");
        Assert.Equal((0.25, 0.8), (obj.X, obj.Y));
        Assert.Equal((0.5, 0.0), (obj.DirectionX, obj.DirectionY));
        Assert.Null(obj.HeadingRadians);

        // "heading" is in degrees, 90 giving π/2 and 270 wrapping to −π/2; "angle" is used as
        // radians unchanged.
        Assert.Equal(Math.PI / 2, One("""{"heading":90}""").HeadingRadians!.Value, 9);
        Assert.Equal(-Math.PI / 2, One("""{"heading":270}""").HeadingRadians!.Value, 9);
        Assert.Equal(1.0, One("""{"angle":1.0}""").HeadingRadians);

        var objects = MapObject.FromJson("""{"objects":[{"id":7},{"name":"A","type":"tank"}]}""", new ObjectTracker());
        // Objects may sit under an "objects" key; a numeric id becomes text, and without one the
        // id joins name, type, "none" and the array position (1 here, 5 for the tank in the
        // capture report test).
        Assert.Equal(["7", "A:tank:none:1"], objects.Select(o => o.Id));
        Assert.Empty(MapObject.FromJson("""{"other":[]}""", new ObjectTracker()));
    }

    [Fact]
    public void MapObject_TakesMachFromTheTrackerOrThePlayersFlightState()
    {
        var tracker = new ObjectTracker();
        var first = Assert.Single(MapObject.FromJson("""[{"id":"e","team":"enemy","x":0.5,"y":0.5}]""", tracker));
        Thread.Sleep(50);
        // The same id seen again 50 ms later and moved 0.0001 gets a Mach and a closure speed from
        // the tracker; the first sighting has neither.
        var second = Assert.Single(MapObject.FromJson("""[{"id":"e","team":"enemy","x":0.5001,"y":0.5}]""", tracker));
        Assert.Null(first.Mach);
        Assert.InRange(second.Mach!.Value, 0.01, 5);
        Assert.True(second.ClosureSpeed > 0);

        var state = FlightState.FromJson("""{"TAS, km/h":1235,"Vy, m/s":10}""");
        // With no earlier sighting the player takes Mach from flight state: 1235 / 3.6 / 343 ≈
        // 1.0002.
        var player = One("""{"icon":"player","x":0.5,"y":0.5}""", state);
        Assert.Equal(1.0, player.Mach!.Value, 3);
        Assert.NotNull(player.ClimbAngleDegrees);
    }

    [Fact]
    public void MapInfo_ReadsFlatKeysBoundsAndGridSize_AndThrowsOnMalformedJson()
    {
        // Flat keys, even as strings, win over the map_min array, and grid_steps sets the step.
        var flat = MapInfo.FromJson("""{"min_x":"-5","xmax":5,"map_min_y":-2,"max_y":2,"map_min":[9,9],"grid_steps":[1,2]}""");
        Assert.Equal((-5.0, 5.0, -2.0, 2.0, 1.0, 2.0), (flat.MinX, flat.MaxX, flat.MinY, flat.MaxY, flat.GridStepX, flat.GridStepY));

        var arrays = MapInfo.FromJson("""{"map_min":[1,2],"map_max":[3,4]}""");
        Assert.Equal((1.0, 3.0, 2.0, 4.0), (arrays.MinX, arrays.MaxX, arrays.MinY, arrays.MaxY));

        // Bounds pairs read as [minX, minY], [maxX, maxY]; grid_size alone gives bounds 0..size
        // with no step.
        var bounds = MapInfo.FromJson("""{"bounds":[[10,20],[30,40]]}""");
        Assert.Equal((10.0, 30.0, 20.0, 40.0), (bounds.MinX, bounds.MaxX, bounds.MinY, bounds.MaxY));

        var grid = MapInfo.FromJson("""{"grid_size":[2048,1024]}""");
        Assert.Equal((0.0, 2048.0, 0.0, 1024.0), (grid.MinX, grid.MaxX, grid.MinY, grid.MaxY));
        Assert.Null(grid.GridStepX);

        Assert.ThrowsAny<System.Text.Json.JsonException>(() => MapInfo.FromJson("{"));
    }

    [Fact]
    public void FlightState_FlattensNestedValues_ReadsCommaDecimals_AndDerivesMachAndClimb()
    {
        // Nested values flatten to dotted paths with [i] indexes, and booleans become "True". With
        // no TAS, IAS 72 km/h = 20 m/s drives Mach, and the climb angle is asin(10 / 20) = 30°.
        var state = FlightState.FromJson("""{"a":{"b":[5,"x"]},"IAS":"72,0","Vy, m/s":10,"flag":true}""");
        Assert.Equal("5", state.Values["a.b[0]"]);
        Assert.Equal("x", state.Values["a.b[1]"]);
        Assert.Equal("True", state.Values["flag"]);
        Assert.Equal(72.0, state.IndicatedAirspeedKmh);
        Assert.Equal(30.0, state.ClimbAngleDegrees!.Value, 6);
        Assert.Equal(72 / 3.6 / 343, state.Mach!.Value, 6);

        Assert.Same(FlightState.Empty, FlightState.FromJson("{ broken"));
        // Zero speed gives no Mach, and Vy 5 m/s exceeds 1 km/h (about 0.28 m/s), so there is no
        // climb angle.
        Assert.Null(FlightState.FromJson("""{"TAS":0}""").Mach);
        Assert.Null(FlightState.FromJson("""{"TAS":1,"Vy":5}""").ClimbAngleDegrees);
    }

    [Fact]
    public void BattleMessage_ReadsEnvelopes_StripsTags_AndDropsDuplicatesAndBlanks()
    {
        var messages = BattleMessage.FromJson("""
            {"events":{"items":["plain"]},
             "damage":[{"msg":"<b>Hit</b> <i>x</i>","enemy":true},{"msg":"a > b","is_enemy":false},
                       {"text":"<b>Hit</b> x","enemy":true},{"msg":"  "},{"msg":"Hit x","enemy":false}],
             "ignored":[{"msg":"skipped"}]}
            """);
        // Tags are stripped but a lone ">" stays; the second "Hit x" with enemy true is a
        // duplicate and dropped, while the one with enemy false is kept; blanks and the "ignored"
        // key are skipped.
        Assert.Equal(
            [new BattleMessage("plain", null), new BattleMessage("Hit x", true), new BattleMessage("a > b", false), new BattleMessage("Hit x", false)],
            messages);
        Assert.Equal([new BattleMessage("42", null)], BattleMessage.FromJson("""[{"msg":42,"enemy":"yes"}]"""));
        Assert.Empty(BattleMessage.FromJson("[ broken"));
        Assert.Empty(BattleMessage.FromJson(" "));
    }

    [Fact]
    public void CoordinateProjector_UsesBounds_FallsBackToNormalized_AndMeasuresKm()
    {
        var viewport = new MapViewport(10, 20, 100, 200);
        var bounds = MapInfo.FromJson("""{"bounds":[[0,0],[10,10]]}""");
        // Read as left 10, top 20, width 100, height 200: 2.5 of 0..10 gives 10 + 0.25 × 100 = 35,
        // and 7.5 gives 20 + 0.75 × 200 = 170, with y not flipped.
        Assert.Equal(new ProjectedPoint(35, 170), CoordinateProjector.Project(new MapObject { Id = "a", X = 2.5, Y = 7.5 }, bounds, viewport));
        // Points outside bounds clamp to the edges; without bounds the raw coordinate is taken as
        // 0..1, and a missing Y gives null.
        Assert.Equal(new ProjectedPoint(110, 20), CoordinateProjector.Project(new MapObject { Id = "a", X = 20, Y = -1 }, bounds, viewport));
        Assert.Equal(new ProjectedPoint(35, 20), CoordinateProjector.Project(new MapObject { Id = "a", X = 0.25, Y = -1 }, MapInfo.Empty, viewport));
        Assert.Null(CoordinateProjector.Project(new MapObject { Id = "a", X = 1 }, bounds, viewport));

        // Distance uses 100 km per normalized unit: hypot(0.03, 0.04) = 0.05, so 5 km; a missing
        // coordinate gives NaN.
        Assert.Equal(5.0, CoordinateProjector.ApproximateDistanceKm(new MapObject { Id = "a", X = 0, Y = 0 }, new MapObject { Id = "b", X = 0.03, Y = 0.04 }), 9);
        Assert.True(double.IsNaN(CoordinateProjector.ApproximateDistanceKm(new MapObject { Id = "a" }, new MapObject { Id = "b", X = 0, Y = 0 })));
    }

    [Fact]
    public void LoopbackGuard_AndClient_AcceptOnlyPlainHttpOnThisMachine()
    {
        // Only http on localhost or ::1 passes, with the host compared without regard to case; the
        // client constructor throws ArgumentException for the same rejects.
        Assert.True(LoopbackGuard.IsLoopbackHttp(new Uri("http://localhost:8111/")));
        Assert.True(LoopbackGuard.IsLoopbackHttp(new Uri("http://[::1]:8111/")));
        Assert.False(LoopbackGuard.IsLoopbackHttp(new Uri("https://localhost:8111/")));
        Assert.False(LoopbackGuard.IsLoopbackHttp(new Uri("http://example.com:8111/")));
        Assert.False(LoopbackGuard.IsLoopbackHttp(new Uri("map_obj.json", UriKind.Relative)));
        Assert.True(LoopbackGuard.IsLoopbackHost("LOCALHOST"));
        Assert.False(LoopbackGuard.IsLoopbackHost("example.com"));

        Assert.Throws<ArgumentException>(() => new WarThunderClient(new Uri("http://example.com:8111/")));
        Assert.Throws<ArgumentException>(() => new WarThunderClient(new Uri("https://localhost:8111/")));
    }
}
