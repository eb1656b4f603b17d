/*
 * Categories for map objects; Unknown comes first, so it is the enum's default.
 */
namespace Brirebex.Core.Models;

public enum MapObjectKind
{
    Unknown,
    Ally,
    Squad,
    Enemy,
    Player,
    Objective
}
