using System.Text.Json;

namespace Brirebex.Core.Models;

/// <summary>
/// Represents one entry returned by the battle chat/log endpoint.
/// </summary>
/// <param name="Text">Player-visible event text.</param>
/// <param name="Enemy">True when the entry is marked as coming from an enemy, false when it is marked otherwise, null when unknown.</param>
public sealed record BattleMessage(string Text, bool? Enemy)
{
    /// <summary>
    /// Parses a couple of JSON envelopes. The parser deliberately stays loose so it keeps
    /// working when another wrapper is added around the message array.
    /// </summary>
    public static IReadOnlyList<BattleMessage> FromJson(string json)
    {
        // Blank or whitespace input yields an empty list rather than a parse error.
        if (string.IsNullOrWhiteSpace(json))
        {
            return Array.Empty<BattleMessage>();
        }

        try
        {
            using var document = JsonDocument.Parse(json);
            var messages = new List<BattleMessage>();
            Collect(document.RootElement, messages);
            // Entries with blank text are dropped, then duplicates with the same enemy flag and
            // text are kept once, first occurrence wins.
            return messages
                .Where(m => !string.IsNullOrWhiteSpace(m.Text))
                .DistinctBy(m => $"{m.Enemy}:{m.Text}", StringComparer.Ordinal)
                .ToArray();
        }
        catch (JsonException)
        {
            // Malformed JSON is treated the same as no messages, so callers never see a
            // JsonException.
            return Array.Empty<BattleMessage>();
        }
    }

    private static void Collect(JsonElement element, List<BattleMessage> messages)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Array:
                foreach (var child in element.EnumerateArray())
                {
                    Collect(child, messages);
                }
                break;
            case JsonValueKind.Object:
                // An object that already carries message text is taken as a leaf; its children are
                // not searched, so nested message arrays under it are ignored.
                if (TryCreate(element, out var message))
                {
                    messages.Add(message);
                    return;
                }

                foreach (var property in element.EnumerateObject())
                {
                    // Only these wrapper names are followed; any other property of a non-message
                    // object is skipped.
                    if (property.Name is "items" or "events" or "damage" or "messages" or "gamechat" or "hudmsg")
                    {
                        Collect(property.Value, messages);
                    }
                }

                break;
            case JsonValueKind.String:
                // A bare string has no enemy marker, so Enemy stays null; blank results are
                // filtered out later.
                messages.Add(new BattleMessage(Clean(element.GetString()), null));
                break;
        }
    }

    private static bool TryCreate(JsonElement element, out BattleMessage message)
    {
        var text = ReadString(element, "text", "msg", "message", "event", "title");
        if (string.IsNullOrWhiteSpace(text))
        {
            message = new BattleMessage(string.Empty, null);
            return false;
        }

        var enemy = ReadBool(element, "enemy", "is_enemy", "hostile");
        message = new BattleMessage(Clean(text), enemy);
        return true;
    }

    private static string? ReadString(JsonElement element, params string[] names)
    {
        foreach (var name in names)
        {
            if (!element.TryGetProperty(name, out var value))
            {
                continue;
            }

            // Non-string values such as numbers are kept as their raw JSON text rather than
            // rejected.
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.ToString();
        }

        return null;
    }

    private static bool? ReadBool(JsonElement element, params string[] names)
    {
        foreach (var name in names)
        {
            if (!element.TryGetProperty(name, out var value))
            {
                continue;
            }

            // A key present with a non-boolean value is skipped and the next spelling is tried.
            if (value.ValueKind is JsonValueKind.True or JsonValueKind.False)
            {
                return value.GetBoolean();
            }
        }

        return null;
    }

    private static string Clean(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        var value = text;
        while (true)
        {
            var start = value.IndexOf('<', StringComparison.Ordinal);
            var end = start < 0 ? -1 : value.IndexOf('>', start);
            // Stops when no '<' remains or no '>' follows it, so "a > b" survives untouched and
            // "a > b <i>c</i>" becomes "a > b c".
            if (start < 0 || end <= start)
            {
                break;
            }

            // Removes the first "<...>" span per pass, e.g. "<b>Hit</b>" becomes "Hit" after two
            // passes.
            value = value.Remove(start, end - start + 1);
        }

        return value.Trim();
    }
}
