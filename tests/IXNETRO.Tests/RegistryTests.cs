namespace IXNETRO.Tests;

public class RegistryTests
{
    [Fact]
    public void OverrideBeginTakesEffectWithoutLogging()
    {
        using var sandbox = new Sandbox();
        var movie = sandbox.Movie("colours.mp4", "color=c=red:s=64x48:r=1:d=600[a];color=c=blue:s=64x48:r=1:d=600[b];[a][b]concat");
        sandbox.Registry(("overridebegin", "700"));

        Assert.Equal(0, sandbox.Run("-c", "1", "-r", "1", movie));

        var pixel = Sandbox.Pixel(Path.Combine(sandbox.Movies, "colours_s.jpg"), 32, 24);
        Assert.True(pixel[2] > 200 && pixel[0] < 50, $"the tile is not the second colour: {pixel[0]},{pixel[1]},{pixel[2]}");
    }
}
