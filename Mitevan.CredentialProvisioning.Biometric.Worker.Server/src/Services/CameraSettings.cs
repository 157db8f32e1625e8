/*
 * Process-wide settings held only in memory: the last used camera index and the crop ratio,
 * starting at 0 and 120 by 120. GetInstance creates the instance lazily under a lock, so
 * concurrent first calls share one object.
 */
namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Services;

public class CameraSettings
{
    
    #region Singleton
    private static object _lock = new();
    private static CameraSettings? _instance = null;
    protected CameraSettings() { }
    public static CameraSettings GetInstance()
    {
        lock (_lock)
        {
            if (_instance == null)
            {
                _instance = new CameraSettings();
            }

            return _instance;
        }
    }
    #endregion
    
    public int CameraIndex { get; set; } = 0;

    public double RatioX { get; set; } = 120;
    public double RatioY { get; set; } = 120;
}
