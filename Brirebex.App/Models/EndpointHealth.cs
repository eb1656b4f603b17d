/*
 * Records one endpoint's path, whether it is required, its health state and detail text.
 */
namespace Brirebex.App.Models;

public sealed record EndpointHealth(
    string Path,
    bool Required,
    EndpointHealthState State,
    string Detail);
