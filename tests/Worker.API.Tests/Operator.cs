using System.Diagnostics;

namespace Worker.API.Tests;

/// <summary>
/// The person at the worker's screen: finds a dialog by its title and uses it with the mouse and
/// keyboard (xdotool on the worker's X display).
/// </summary>
public class Operator
{
    private readonly string _display;

    public Operator(string display)
    {
        _display = display;
    }

    private string Xdo(params string[] args)
    {
        var start = new ProcessStartInfo("xdotool") { RedirectStandardOutput = true };
        foreach (var arg in args)
            start.ArgumentList.Add(arg);
        start.Environment["DISPLAY"] = _display;
        using var xdo = Process.Start(start)!;
        var output = xdo.StandardOutput.ReadToEndAsync();
        if (!xdo.WaitForExit(30000))
        {
            xdo.Kill();
            throw new TimeoutException($"xdotool {string.Join(" ", args)} did not end.");
        }
        return output.Result.Trim();
    }

    /// <summary>The window of that title, once it is shown, and its scale against the designer's client size.</summary>
    private (string Id, double ScaleX, double ScaleY) Window(string title, int designWidth, int designHeight)
    {
        var id = Xdo("search", "--sync", "--onlyvisible", "--name", $"^{title}$").Split('\n')[0];
        var geometry = Xdo("getwindowgeometry", "--shell", id).Split('\n').Select(l => l.Split('=')).ToDictionary(p => p[0], p => p[1]);
        return (id, double.Parse(geometry["WIDTH"]) / designWidth, double.Parse(geometry["HEIGHT"]) / designHeight);
    }

    private void Move((string Id, double ScaleX, double ScaleY) window, int x, int y) =>
        Xdo("mousemove", "--window", window.Id, ((int)(x * window.ScaleX)).ToString(), ((int)(y * window.ScaleY)).ToString());

    /// <summary>
    /// In the signature dialog, writes a stroke on the pad (when asked to) and presses Save.
    /// </summary>
    public void SignAndSave(bool sign = true)
    {
        var dialog = Window("Signature Capture", 345, 218);
        // A busy machine may lay the dialog out after it is shown: a stroke or click that misses
        // leaves the dialog open, so the person tries again.
        for (var attempt = 0; attempt < 5 && Visible("Signature Capture"); attempt++)
        {
            Thread.Sleep(500);
            if (sign)
            {
                Move(dialog, 40, 120);
                Xdo("mousedown", "1");
                foreach (var (x, y) in new[] { (70, 60), (110, 140), (160, 50), (210, 130), (280, 70) })
                    Move(dialog, x, y);
                Xdo("mouseup", "1");
            }
            Move(dialog, 97, 194);
            Xdo("click", "1");
            Thread.Sleep(1500);
        }
    }

    private bool Visible(string title) => Xdo("search", "--onlyvisible", "--name", $"^{title}$").Length > 0;

    /// <summary>Answers the message box of that title with Enter.</summary>
    public void Confirm(string title)
    {
        var id = Xdo("search", "--sync", "--onlyvisible", "--name", $"^{title}$").Split('\n')[0];
        Xdo("windowfocus", id, "key", "Return");
    }
}
