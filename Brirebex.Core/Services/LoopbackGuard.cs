/*
 * Limits network targets to the local machine. A URI passes only if it is absolute, uses the plain
 * http scheme and has a loopback host; EnsureLoopbackHttp throws ArgumentException otherwise.
 * IsLoopbackHost checks a bare host string.
 */
using System.Net;

namespace Brirebex.Core.Services;

public static class LoopbackGuard
{
    public static void EnsureLoopbackHttp(Uri uri, string parameterName)
    {
        if (!IsLoopbackHttp(uri))
        {
            throw new ArgumentException("Only HTTP loopback addresses are allowed.", parameterName);
        }
    }

    public static bool IsLoopbackHttp(Uri uri)
        => uri.IsAbsoluteUri &&
           string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) &&
           uri.IsLoopback;

    /// <summary>
    /// Accepts "localhost" in any letter case, or a literal loopback IP address. Other host names
    /// are never resolved, so they return false.
    /// </summary>
    public static bool IsLoopbackHost(string host)
    {
        if (string.IsNullOrWhiteSpace(host))
        {
            return false;
        }

        if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return IPAddress.TryParse(host, out var address) && IPAddress.IsLoopback(address);
    }
}
