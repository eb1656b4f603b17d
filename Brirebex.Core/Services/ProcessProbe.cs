/*
 * Reports whether any process named "aces" is running, and treats any failure to list processes as
 * not running.
 */
using System.Diagnostics;

namespace Brirebex.Core.Services;

public sealed class ProcessProbe
{
    public bool IsWarThunderRunning()
    {
        try
        {
            return Process.GetProcessesByName("aces").Length > 0;
        }
        catch
        {
            return false;
        }
    }
}
