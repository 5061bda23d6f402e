namespace IXNETRO.Tests;

public class ThumbnailTests
{
    [Fact]
    public void OneMovieGetsItsThumbnailBesideIt()
    {
        using var sandbox = new Sandbox();
        var movie = sandbox.Movie("clip.mp4", "testsrc=s=320x240:r=1:d=60");

        // Two 320x240 tiles per row and two rows make 640x480.
        Assert.Equal(0, sandbox.Run("-c", "2", "-r", "2", "-w", "640", movie));

        Assert.Equal("640x480", Sandbox.Size(Path.Combine(sandbox.Movies, "clip_s.jpg")));
        // The scratch folder must exist, or GetFiles throws, and must hold nothing after the run.
        Assert.Empty(Directory.GetFiles(Path.Combine(sandbox.Temp, "ixnetro_replacement")));
    }

    [Fact]
    public void WithoutAWidthTheThumbnailTakesTheMoviesSize()
    {
        using var sandbox = new Sandbox();
        // ffmpeg describes this stream as "yuv420p(tv, progressive), 320x180"
        var movie = sandbox.Movie("clip.mkv", "testsrc=s=320x180:r=1:d=60");

        // No -w is given.
        Assert.Equal(0, sandbox.Run("-c", "2", "-r", "2", movie));

        Assert.Equal("320x180", Sandbox.Size(Path.Combine(sandbox.Movies, "clip_s.jpg")));
    }

    [Fact]
    public void BatchWalksTheFolderAndItsSubfolders()
    {
        using var sandbox = new Sandbox();
        sandbox.Movie("a.mp4", "testsrc=s=320x240:r=1:d=60");
        sandbox.Movie("sub/b.avi", "testsrc=s=320x240:r=1:d=60");
        File.WriteAllText(Path.Combine(sandbox.Movies, "notes.txt"), "not a movie");
        var output = Path.Combine(sandbox.Root, "out");

        // notes.txt must be skipped and sub/b.avi found; -O gathers both thumbnails into one
        // folder.
        Assert.Equal(0, sandbox.Run("-c", "2", "-r", "1", "-O", output, "-o", "_t.jpg", sandbox.Movies));

        // Sorted, since GetFiles gives no fixed order.
        Assert.Equal(new[] { "a_t.jpg", "b_t.jpg" }, Directory.GetFiles(output).Select(Path.GetFileName).Order());
    }

    [Fact]
    public void ExistingThumbnailsAreKept()
    {
        using var sandbox = new Sandbox();
        var beside = sandbox.Movie("beside.mp4", "testsrc=s=320x240:r=1:d=60");
        var thumbnail = Path.Combine(sandbox.Movies, "beside_s.jpg");
        File.WriteAllText(thumbnail, "kept");
        var known = sandbox.Movie("known.mp4", "testsrc=s=320x240:r=1:d=60");
        var videos = Directory.CreateDirectory(Path.Combine(sandbox.MediaPortal, "Thumbs", "videos")).FullName;
        File.WriteAllText(Path.Combine(videos, "known.jpg"), "kept");

        // beside_s.jpg already exists.
        Assert.Equal(0, sandbox.Run("-c", "2", "-r", "2", beside));
        // known.jpg in MediaPortal's Thumbs\videos counts as an existing thumbnail, so no _s.jpg
        // is made.
        Assert.Equal(0, sandbox.Run("-c", "2", "-r", "2", known));

        // Still the text written above, not an image.
        Assert.Equal("kept", File.ReadAllText(thumbnail));
        Assert.False(File.Exists(Path.Combine(sandbox.Movies, "known_s.jpg")));
    }

    [Fact]
    public void ShortMoviesAndOtherFilesAreLeftAlone()
    {
        using var sandbox = new Sandbox();
        var shortMovie = sandbox.Movie("short.mp4", "testsrc=s=320x240:r=1:d=20");
        var notes = Path.Combine(sandbox.Movies, "notes.txt");
        File.WriteAllText(notes, "not a movie");

        // A 20-second movie is short enough to be skipped.
        Assert.Equal(0, sandbox.Run("-c", "2", "-r", "2", shortMovie));
        Assert.Equal(0, sandbox.Run("-c", "2", "-r", "2", notes));

        // Only the two inputs remain; sorted full paths put notes.txt first.
        Assert.Equal(new[] { notes, shortMovie }, Directory.GetFiles(sandbox.Movies).Order());
    }
}
