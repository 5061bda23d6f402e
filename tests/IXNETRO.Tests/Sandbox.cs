/*
 * Gives each test a fresh root folder holding its own temp, HOME, ALLUSERSPROFILE and movies
 * folders, and runs IXNETRO.exe under mono with those variables pointed into it. ffmpeg and
 * ffprobe helpers make input movies and read back image sizes and pixels. A test creates a
 * Sandbox, may write registry values and movies, calls Run, inspects the files, and Dispose then
 * deletes the whole root.
 */
using System.Diagnostics;

namespace IXNETRO.Tests;

// One run's own temp, HOME (its own Mono registry) and ALLUSERSPROFILE folders, and the built IXNETRO.exe run under mono in them.
public sealed class Sandbox : IDisposable
{
    /// <summary>
    /// The path goes five levels up from the test output folder, then into src/IXNETRO/bin, using
    /// the name of the folder above the test's own output folder, then net48.
    /// </summary>
    public static readonly string Built = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src/IXNETRO/bin",
        new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net48/IXNETRO.exe"));

    /// <summary>
    /// This is writable so a test can point Run at a copy placed elsewhere.
    /// </summary>
    public string Program = Built;
    public readonly string Root = Directory.CreateTempSubdirectory("ixnetro.").FullName;
    public string Temp => Path.Combine(Root, "temp");
    public string Home => Path.Combine(Root, "home");
    public string AllUsers => Path.Combine(Root, "allusers");
    public string MediaPortal => Path.Combine(AllUsers, "Team Mediaportal", "Mediaportal");
    public string Movies => Path.Combine(Root, "movies");

    public Sandbox()
    {
        foreach (var folder in new[] { Temp, Home, AllUsers, Movies }) Directory.CreateDirectory(folder);
    }

    public int Run(params string[] args) => Run(out _, args);

    public int Run(out string output, params string[] args)
    {
        var start = new ProcessStartInfo("mono") { RedirectStandardOutput = true };
        start.ArgumentList.Add(Program);
        foreach (var arg in args) start.ArgumentList.Add(arg);
        // These replace the real variables for the child only, so its registry, temp files and
        // MediaPortal paths stay under Root.
        start.Environment["temp"] = Temp;
        start.Environment["HOME"] = Home;
        start.Environment["ALLUSERSPROFILE"] = AllUsers;
        using var process = Process.Start(start)!;
        // Output is read to the end before waiting, so a full pipe cannot stall the child.
        output = process.StandardOutput.ReadToEnd();
        // A run longer than two minutes fails the test without killing the process.
        Assert.True(process.WaitForExit(120_000), "IXNETRO.exe did not finish");
        return process.ExitCode;
    }

    // HKCU\Software\IXNETRO as Mono keeps it.
    public void Registry(params (string Name, string Value)[] values)
    {
        var key = Path.Combine(Home, ".mono/registry/CurrentUser/software/ixnetro");
        Directory.CreateDirectory(key);
        // Each call replaces any earlier file, so it must pass the complete set of values, all
        // typed as strings.
        File.WriteAllText(Path.Combine(key, "values.xml"),
            "<values>" + string.Concat(values.Select(v => $"<value name=\"{v.Name}\" type=\"string\">{v.Value}</value>")) + "</values>");
    }

    // A movie made from an ffmpeg filter graph of lavfi sources, e.g. "testsrc=s=320x240:r=1:d=60".
    public string Movie(string name, string graph)
    {
        var path = Path.Combine(Movies, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        FFmpeg("ffmpeg", "-v", "error", "-y", "-filter_complex", graph, "-pix_fmt", "yuv420p", path);
        return path;
    }

    public static string Size(string image) =>
        System.Text.Encoding.ASCII.GetString(FFmpeg("ffprobe", "-v", "error", "-show_entries", "stream=width,height", "-of", "csv=p=0:s=x", image)).Trim();

    // The red, green and blue of one pixel.
    public static byte[] Pixel(string image, int x, int y) =>
        FFmpeg("ffmpeg", "-v", "error", "-i", image, "-vf", $"format=rgb24,crop=1:1:{x}:{y}", "-f", "rawvideo", "-pix_fmt", "rgb24", "-");

    static byte[] FFmpeg(string program, params string[] args)
    {
        var start = new ProcessStartInfo(program, args) { RedirectStandardOutput = true };
        using var process = Process.Start(start)!;
        using var output = new MemoryStream();
        // All output is copied before waiting, and a nonzero exit fails the calling test.
        process.StandardOutput.BaseStream.CopyTo(output);
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output.ToArray();
    }

    /// <summary>
    /// Removes Root recursively, including every movie, thumbnail and registry file made during the
    /// test.
    /// </summary>
    public void Dispose() => Directory.Delete(Root, true);
}
