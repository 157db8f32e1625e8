using Microsoft.AspNetCore.Mvc;

namespace Mitevan.CredentialProvisioning.Server;

/// <summary>
/// The layout shows TempData "AppToast" (and "AppToastWarning") once, after a redirect; the value
/// is a SharedResource key.
/// </summary>
public static class ControllerToastExtensions
{
    public static void SetToast(this Controller controller, string resourceKey)
    {
        controller.TempData["AppToast"] = resourceKey;
    }

    public static void SetWarningToast(this Controller controller, string resourceKey)
    {
        controller.TempData["AppToastWarning"] = resourceKey;
    }
}
