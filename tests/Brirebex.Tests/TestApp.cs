/*
 * Test host for every test class: it registers the headless Avalonia app, points settings at a
 * per-process temporary folder before any test runs, pumps the UI dispatcher while waiting, and
 * reads pixels from captured frames. FeedHandler serves feeds from memory, so the real
 * WarThunderClient and LiveMapService run without a game. Parallel runs are off because tests
 * share one settings file and one dispatcher.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Brirebex.App.Services;
using Brirebex.Core.Services;
using Brirebex.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brirebex.Tests;

/// <summary>
/// The real App on Avalonia's headless platform with Skia, so frames can be captured. Settings go
/// to a temporary folder, never to the user's own.
/// </summary>
public static class TestApp
{
    /// <summary>
    /// The process id keeps separate test runs from sharing a folder.
    /// </summary>
    public static readonly string DataHome = Path.Combine(Path.GetTempPath(), $"brirebex-tests-{Environment.ProcessId}");

    [ModuleInitializer]
    internal static void PointSettingsAtTemporaryFolder()
    {
        // LocalApplicationData resolves to "" for a folder that does not exist.
        Directory.CreateDirectory(Path.Combine(DataHome, "Brirebex"));
        // Runs as a module initializer, so the variable is set before any test creates a
        // SettingsStore.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
    }

    /// <summary>
    /// Headless drawing is off, so Skia renders real pixels for CaptureRenderedFrame to return.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<Brirebex.App.App>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
        .WithInterFont();

    /// <summary>
    /// Makes the next load start without a saved file.
    /// </summary>
    public static void DeleteSettings() => File.Delete(new SettingsStore().SettingsPath);

    /// <summary>
    /// Runs the UI thread's posted work until the condition holds.
    /// </summary>
    public static void WaitFor(Func<bool> condition, int timeoutMs = 10000)
    {
        var clock = Stopwatch.StartNew();
        // The condition is checked first, so this returns at once if it already holds; otherwise
        // work queued on the dispatcher runs on this thread between checks, 20 ms apart, until the
        // timeout fails the test.
        while (!condition())
        {
            Assert.True(clock.ElapsedMilliseconds < timeoutMs, "timed out waiting");
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }
    }

    public static Color PixelAt(WriteableBitmap frame, int x, int y)
    {
        using var buffer = frame.Lock();
        var rgba = new byte[4];
        // The offset is row × RowBytes plus 4 bytes per pixel, and the four bytes are read as red,
        // green, blue, alpha.
        Marshal.Copy(buffer.Address + y * buffer.RowBytes + x * 4, rgba, 0, 4);
        return Color.FromArgb(rgba[3], rgba[0], rgba[1], rgba[2]);
    }

    public static byte[] Bytes(WriteableBitmap frame)
    {
        using var buffer = frame.Lock();
        // Copies whole rows, including any padding, so frames compare byte for byte only at the
        // same size.
        var bytes = new byte[buffer.RowBytes * buffer.Size.Height];
        Marshal.Copy(buffer.Address, bytes, 0, bytes.Length);
        return bytes;
    }
}

/// <summary>
/// Answers the client's requests from the test's own feed bodies; a missing feed is a 404 and a
/// failing one a 500; one timing out throws as HttpClient's timeout does.
/// </summary>
public sealed class FeedHandler : HttpMessageHandler
{
    /// <summary>
    /// Body served for map.img.
    /// </summary>
    public const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR42mNQcEgAIgYIBQAUDgMBMCd5lwAAAABJRU5ErkJggg==";

    public ConcurrentDictionary<string, string> Feeds { get; } = new()
    {
        ["map_info.json"] = """{"bounds":[[0,0],[1,1]]}""",
        ["map_obj.json"] = """
            [{"icon":"Player","type":"aircraft","x":0.5,"y":0.5},
             {"icon":"Fighter","team":"ally","type":"aircraft","x":0.4,"y":0.5},
             {"icon":"Fighter","team":"enemy","type":"aircraft","x":0.6,"y":0.5}]
            """,
        ["state"] = """{"TAS, km/h":900}""",
        ["hudmsg"] = """{"damage":[{"msg":"<b>Bandit</b> hit you","enemy":true},{"msg":"Zone A captured"}]}""",
        ["gamechat"] = """[{"msg":"cover me","enemy":false}]"""
    };

    /// <summary>
    /// Only the key matters in Failing and TimingOut; the value is never read.
    /// </summary>
    public ConcurrentDictionary<string, bool> Failing { get; } = new();

    public ConcurrentDictionary<string, bool> TimingOut { get; } = new();

    public static LiveMapService CreateService(FeedHandler feeds) =>
        new(new WarThunderClient(new HttpClient(feeds)), new ProcessProbe());

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Request paths begin with a slash, trimmed so that they match the keys above.
        var path = request.RequestUri!.AbsolutePath.TrimStart('/');
        if (TimingOut.ContainsKey(path))
        {
            throw new TaskCanceledException("timed out");
        }

        // Checked in order: timeout, forced 500, the fixed map.img bytes, a stored body, else 404.
        // Removing a feed therefore gives 404, while map.img can fail only through Failing or
        // TimingOut.
        var response = Failing.ContainsKey(path)
            ? new HttpResponseMessage(HttpStatusCode.InternalServerError)
            : path == "map.img"
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(Convert.FromBase64String(Png)) }
                : Feeds.TryGetValue(path, out var body)
                    ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body) }
                    : new HttpResponseMessage(HttpStatusCode.NotFound);
        return Task.FromResult(response);
    }
}
