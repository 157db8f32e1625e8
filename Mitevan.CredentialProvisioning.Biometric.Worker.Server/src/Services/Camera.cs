/*
 * Captures frames from a video device on a background thread with OpenCvSharp, keeps the newest in
 * Image and raises ImageChanged for each one. On Windows, devices are listed through the
 * DirectShow device enumerator; elsewhere they come from /sys/class/video4linux. A device's
 * position in that list is the index passed to VideoCapture. One lock serializes start, stop, each
 * frame read and snapshots. StartCamera creates a fresh thread every time, and an older thread's
 * loop exits once cameraThrd no longer refers to it.
 */
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Services;

public class Camera : IDisposable
{
    #region Private members

    /// <summary>
    /// Held by start, stop, each frame read and snapshots, so capture and Image never change under
    /// another of these.
    /// </summary>
    private object _lock = new object();
    private VideoCapture? capture;
    /// <summary>
    /// The only thread allowed to keep running the capture loop; any other loop thread exits when
    /// it sees a different value.
    /// </summary>
    private Thread? cameraThrd;

    #endregion

    #region Public properties and events
    /// <summary>
    /// Owned by this class and disposed when the next frame replaces it, so subscribers must copy
    /// it to keep it.
    /// </summary>
    public Bitmap? Image { get; private set; }
    public event EventHandler<Bitmap?>? ImageChanged;

    public bool IsCameraRunning { get; private set; }
    public int CurrentCamera { get; private set; }

    internal static readonly Guid SystemDeviceEnum = new(0x62BE5D10, 0x60EB, 0x11d0, 0xBD, 0x3B, 0x00, 0xA0, 0xC9, 0x11,
        0xCE, 0x86);

    // CLSID constants for camera enumeration
    internal static readonly Guid VideoInputDevice = new("{860BB310-5D01-11d0-BD3B-00A0C911CE86}");
    #endregion

    #region Public methods

    /// <summary>
    /// Restarts capture only when it is running and the index changes; otherwise it just records
    /// the index for the next StartCamera.
    /// </summary>
    public void SelectCamera(int cameraIndex)
    {
        bool shouldRestart = IsCameraRunning && CurrentCamera != cameraIndex;
        if (shouldRestart)
        {
            StopCamera();
        }

        CurrentCamera = cameraIndex;

        if (shouldRestart)
        {
            StartCamera();
        }
    }

    /// <summary>
    /// Returns names of the form "Camera {index} - {name}" in the order that CurrentCamera indexes.
    /// A COM failure is swallowed, and the devices read so far are returned.
    /// </summary>
    public string[] GetDevices()
    {
        var cameras = new List<string>();

        object? comObj = null;
        object? enumObj = null;
        ICreateDevEnum? enumerator = null;
        IEnumMoniker? enumMoniker = null;
        IMoniker[] monikers = new IMoniker[100];
        IPropertyBag? bag = null;

        // The COM device enumerator exists on Windows only (Mono aborts on it elsewhere): there the
        // video4linux devices are listed instead.
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
        {
            const string videoDevices = "/sys/class/video4linux";
            var devices = Directory.Exists(videoDevices) ? Directory.GetDirectories(videoDevices, "video*") : new string[0];
            // Sorting by length first puts video2 before video10, which plain ordinal order would
            // not.
            foreach (var device in devices.OrderBy(d => d.Length).ThenBy(d => d, StringComparer.Ordinal))
            {
                var nameFile = Path.Combine(device, "name");
                var name = File.Exists(nameFile) ? File.ReadAllText(nameFile).Trim() : Path.GetFileName(device);
                cameras.Add($"Camera {cameras.Count} - {name}");
            }
            return cameras.ToArray();
        }

        try
        {
            // Create the System Device Enumerator
            var enumeratorType = Type.GetTypeFromCLSID(SystemDeviceEnum);
            if (enumeratorType != null)
            {
                enumObj = Activator.CreateInstance(enumeratorType);
                enumerator = enumObj as ICreateDevEnum;

                if (enumerator != null)
                {
                    // Create an enumerator for video input devices
                    Guid videoInputDevice = VideoInputDevice;
                    enumerator.CreateClassEnumerator(ref videoInputDevice, out enumMoniker, 0);
                }

                if (enumMoniker != null)
                {
                    int index = 0;
                    Guid iid = typeof(IPropertyBag).GUID;
                    // Next asks for one moniker in slot 0 and returns 0 while it delivered one.
                    while (enumMoniker.Next(1, monikers, IntPtr.Zero) == 0)
                    {
                        // Bind to the property bag
                        monikers[0].BindToStorage(null, null, ref iid, out comObj);
                        bag = (IPropertyBag)comObj;

                        // Get the friendly name
                        object val = "";
                        bag.Read("FriendlyName", ref val, IntPtr.Zero);

                        cameras.Add($"Camera {index} - {val}");
                        index++;
                    }
                }
            }
        }
        catch (Exception)
        {
            // ignored
        }
        finally
        {
            // Clean up COM objects
            bag = null;

            if (comObj != null)
            {
                Marshal.ReleaseComObject(comObj);
                comObj = null;
            }

            enumerator = null;
            enumMoniker = null;
        }

        return cameras.ToArray();
    }

    public void StartCamera()
    {
        lock (_lock)
        {
            // Each start makes a new thread. The flag is set before Start so that the loop's
            // condition already holds when the thread begins.
            cameraThrd = new Thread(StartCameraCallback);
            IsCameraRunning = true;
            cameraThrd.Start();
        }
    }

    public void StopCamera()
    {
        lock (_lock)
        {
            if (IsCameraRunning)
            {
                // Clearing cameraThrd makes the loop exit at its next identity check; this method
                // does not wait for the thread to end.
                IsCameraRunning = false;
                capture?.Release();
                capture?.Dispose();
                capture = null;
                cameraThrd = null;
            }
        }
    }

    private void StartCameraCallback()
    {
        Mat mat = new Mat();
        capture = new VideoCapture(CurrentCamera, VideoCaptureAPIs.ANY);
        capture.Open(CurrentCamera, VideoCaptureAPIs.ANY);

        // If the device cannot be opened, the thread ends without raising any frame, and the
        // camera no longer counts as running.
        if (capture?.IsOpened() != true)
        {
            // A device that cannot be opened clears the running flag, so TakeSnapshot returns
            // null.
            lock (_lock)
            {
                IsCameraRunning = false;
                capture?.Dispose();
                capture = null;
            }
        }
        else
        {
            // Ends when StopCamera clears the flag. The identity check below also ends an old
            // thread when a stop is quickly followed by a new start.
            while (IsCameraRunning)
            {
                lock (_lock)
                {
                    if (cameraThrd != Thread.CurrentThread) break;
                    // Reading under the lock keeps StopCamera from releasing the capture in the
                    // middle of a read.
                    capture?.Read(mat);

                    if (Image is not null) Image.Dispose();
                    try
                    {
                        Image = mat.ToBitmap();
                    }
                    catch (ArgumentException _)
                    {
                        // A frame that cannot be converted, such as an empty one, is published as
                        // null.
                        Image = null;
                    }

                    // Raised inside the lock, so handlers run on this thread and hold up the next
                    // read until they return.
                    ImageChanged?.Invoke(this, Image);
                }
            }
        }

        if (mat is not null)
        {
            mat.Dispose();
            mat = null;
        }
    }
    
    /// <summary>
    /// Copies the frame under the lock so it cannot be disposed mid-copy. Returns null when capture
    /// is not running, before the first frame, or when the copy fails.
    /// </summary>
    public Bitmap? TakeSnapshot()
    {
        lock (_lock)
        {
            if (IsCameraRunning && Image is not null)
            {
                try
                {
                    return new Bitmap(Image);
                }
                catch (ArgumentException _)
                {
                }
            }
        }
        
        return null;
    }

    #endregion

    #region COM Interfaces for DirectShow

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("29840822-5B84-11D0-BD3B-00A0C911CE86")]
    internal interface ICreateDevEnum
    {
        /// <summary>
        /// PreserveSig returns the HRESULT instead of throwing; GetDevices checks enumMoniker
        /// rather than the result.
        /// </summary>
        [PreserveSig]
        int CreateClassEnumerator([In] ref Guid type, out IEnumMoniker enumMoniker, [In] int flags);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("55272A00-42CB-11CE-8135-00AA004BB851")]
    internal interface IPropertyBag
    {
        [PreserveSig]
        int Read(
            [In, MarshalAs(UnmanagedType.LPWStr)] string propertyName,
            [In, Out, MarshalAs(UnmanagedType.Struct)] ref object pVar,
            [In] IntPtr pErrorLog);

        [PreserveSig]
        int Write(
            [In, MarshalAs(UnmanagedType.LPWStr)] string propertyName,
            [In, MarshalAs(UnmanagedType.Struct)] ref object pVar);
    }

    #endregion

    /// <summary>
    /// Stops capture and frees the last frame; the capture thread is not awaited.
    /// </summary>
    public void Dispose()
    {
        StopCamera();
        if (Image is not null)
        {
            Image.Dispose();
            Image = null;
        }

        GC.SuppressFinalize(this);
    }
}
