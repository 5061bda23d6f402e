/*
 * Each test writes values into the sandbox's Mono registry, runs IXNETRO.exe on a movie generated
 * from lavfi sources, and reads back the resulting _s.jpg or log to check that the value changed
 * the outcome.
 */
namespace IXNETRO.Tests;

public class RegistryTests
{
    [Fact]
    public void OverrideBeginTakesEffectWithoutLogging()
    {
        using var sandbox = new Sandbox();
        // This is 600 seconds of red, then 600 of blue, so 700 lies inside the blue half.
        var movie = sandbox.Movie("colours.mp4", "color=c=red:s=64x48:r=1:d=600[a];color=c=blue:s=64x48:r=1:d=600[b];[a][b]concat");
        sandbox.Registry(("overridebegin", "700"));

        Assert.Equal(0, sandbox.Run("-c", "1", "-r", "1", movie));

        var pixel = Sandbox.Pixel(Path.Combine(sandbox.Movies, "colours_s.jpg"), 32, 24);
        // Pixel returns red, green and blue in that order, so high blue with low red means the
        // blue half was used.
        Assert.True(pixel[2] > 200 && pixel[0] < 50, $"the tile is not the second colour: {pixel[0]},{pixel[1]},{pixel[2]}");
    }

    [Fact]
    public void BordersTileAspectRatioAndMaximumWidthShapeTheThumbnail()
    {
        using var sandbox = new Sandbox();
        var wide = sandbox.Movie("wide.mp4", "testsrc=s=320x160:r=1:d=60");
        var normal = sandbox.Movie("normal.mp4", "testsrc=s=320x240:r=1:d=60");

        sandbox.Registry(("externalborder", "10"), ("keeptilear", "1"));
        Assert.Equal(0, sandbox.Run("-c", "2", "-r", "2", "-w", "660", wide));
        // The expected size fits two 320x160 tiles each way plus 10 pixels on every outer edge:
        // 640+20 by 320+20.
        Assert.Equal("660x340", Sandbox.Size(Path.Combine(sandbox.Movies, "wide_s.jpg")));

        // Registry rewrites values.xml whole, so externalborder and keeptilear are gone for this
        // run.
        sandbox.Registry(("maxthumbnailwidth", "400"));
        Assert.Equal(0, sandbox.Run("-c", "2", "-r", "2", "-w", "640", normal));
        // The requested 640 is cut to 400, and 300 keeps the 4:3 shape of the 320x240 source.
        Assert.Equal("400x300", Sandbox.Size(Path.Combine(sandbox.Movies, "normal_s.jpg")));
    }

    [Fact]
    public void BlankFramesAreGrabbedAgainUnlessDisabled()
    {
        using var sandbox = new Sandbox();
        // The first 12 seconds are black, followed by 48 seconds of test pattern.
        var movie = sandbox.Movie("fade.mp4", "color=c=black:s=320x240:r=1:d=12[a];testsrc=s=320x240:r=1:d=48[b];[a][b]concat");

        Assert.Equal(0, sandbox.Run("-c", "2", "-r", "2", "-w", "640", movie));
        // (100,60) falls inside the first tile, so a channel above 100 there shows a frame other
        // than black.
        Assert.True(Sandbox.Pixel(Path.Combine(sandbox.Movies, "fade_s.jpg"), 100, 60).Max() > 100, "the first tile is black");

        sandbox.Registry(("disableblankframedetection", "1"));
        // -o gives this run its own output name, fade_off.jpg, alongside the first result.
        Assert.Equal(0, sandbox.Run("-c", "2", "-r", "2", "-w", "640", "-o", "_off.jpg", movie));
        // Every channel below 40 means the black opening frame was kept.
        Assert.True(Sandbox.Pixel(Path.Combine(sandbox.Movies, "fade_off.jpg"), 100, 60).Max() < 40, "the first tile is not black");
    }

    [Fact]
    public void DebugValueWritesTheLogIntoMediaPortalsLogs()
    {
        using var sandbox = new Sandbox();
        var movie = sandbox.Movie("clip.mp4", "testsrc=s=320x240:r=1:d=60");
        // The Logs folder is made under the sandbox's ALLUSERSPROFILE before the run.
        var logs = Directory.CreateDirectory(Path.Combine(sandbox.MediaPortal, "Logs")).FullName;
        sandbox.Registry(("debug", "1"));

        Assert.Equal(0, sandbox.Run("-c", "1", "-r", "1", movie));

        Assert.Contains("Successfully generated the thumbnail", File.ReadAllText(Path.Combine(logs, "ixnetro_replacement.log")));
    }
}
