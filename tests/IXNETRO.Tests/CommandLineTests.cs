/*
 * Runs the built IXNETRO.exe in a Sandbox with several command lines, checking the exit code, the
 * help text, and that refused runs write no thumbnail.
 */
namespace IXNETRO.Tests;

public class CommandLineTests
{
    [Fact]
    public void HelpPrintsTheOptions()
    {
        using var sandbox = new Sandbox();
        Assert.Equal(0, sandbox.Run(out var output, "-help"));
        Assert.Contains("-keeptilear", output);
        Assert.Contains("-c XX", output);
    }

    [Fact]
    public void BadCommandLinesAreRefused()
    {
        using var sandbox = new Sandbox();
        var movie = sandbox.Movie("clip.mp4", "testsrc=s=320x240:r=1:d=60");
        var thumbnail = Path.Combine(sandbox.Movies, "clip_s.jpg");

        // A movie path alone exits with 1, and so does "-r 9 -c 2"; only the exit code is checked.
        Assert.Equal(1, sandbox.Run(movie));
        Assert.Equal(1, sandbox.Run("-r", "9", "-c", "2", movie));

        // no ffmpeg.exe beside the program
        sandbox.Program = Path.Combine(sandbox.Root, "IXNETRO.exe");
        // The copy sits alone in the empty sandbox root, so nothing else is beside it.
        File.Copy(Sandbox.Built, sandbox.Program);
        Assert.Equal(1, sandbox.Run("-c", "2", "-r", "2", movie));

        // None of the three refused runs may leave clip_s.jpg behind.
        Assert.False(File.Exists(thumbnail));
    }
}
