namespace Brirebex.App.Models;

public enum EndpointHealthState
{
    Ok,
    Warning,
    Error,
    NotChecked
}
