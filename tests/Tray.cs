using System.Diagnostics;

/// <summary>
/// A system tray on the tests' X display (trayer, as on a desktop; the icons dock from its left end),
/// used with the mouse (xdotool). Linked into the station's and the biometric worker's tests.
/// </summary>
internal sealed class Tray : IDisposable
{
    private readonly Process _trayer = Process.Start(new ProcessStartInfo("trayer", "--edge bottom --align left") { UseShellExecute = false });

    public Tray()
    {
        Xdo("search --sync --name ^panel$");
    }

    public static void Xdo(string arguments)
    {
        using var xdo = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        xdo.StandardOutput.ReadToEnd();
        xdo.WaitForExit();
    }

    /// <summary>
    /// Opens the menu of the program's icon, the first in the tray, and clicks its last item, Quit (the
    /// menu opens above the icon); tries again while the program runs on. True when it ended within a
    /// few seconds.
    /// </summary>
    public bool Quit(Process program)
    {
        for (var attempt = 0; attempt < 3 && !program.HasExited; attempt++)
        {
            Thread.Sleep(1000);
            Xdo("search --name ^panel$ mousemove --window %1 13 13 click 3");
            Thread.Sleep(1000);
            Xdo("mousemove_relative -- 40 -12 click 1");
            program.WaitForExit(5000);
        }
        return program.HasExited;
    }

    public void Dispose()
    {
        _trayer.Kill();
        _trayer.WaitForExit();
        _trayer.Dispose();
    }
}
