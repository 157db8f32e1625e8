using System.Reflection;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Biometric.Worker.Tests;

/// <summary>
/// Reaches a form's designer controls, as a person at the screen would use them.
/// </summary>
internal static class FormsHelper
{
    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(owner);

    public static void Click(Form form, string button) => Field<Button>(form, button).PerformClick();

    /// <summary>Pumps the form's messages until the condition holds or the time runs out.</summary>
    public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) return false;
            Application.DoEvents();
            Thread.Sleep(20);
        }
        return true;
    }
}
