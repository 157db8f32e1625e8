namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Services;

public static class FormExtensions
{
    /// <summary>
    /// Force window to top and set focus
    /// </summary>
    public static void BringWindowsToFront(this System.Windows.Forms.Form form)
    {
        // If it's minimized, restore it
        if (form.WindowState == System.Windows.Forms.FormWindowState.Minimized)
        {
            form.WindowState = System.Windows.Forms.FormWindowState.Normal;
        }

        // Force activation (will actually set focus and bring to front)
        form.Activate();

        // Additional measure: temporarily set TopMost
        form.TopMost = true;
        // Switching TopMost on and straight off raises the window once without pinning it above
        // other applications.
        form.TopMost = false;
    }
}
