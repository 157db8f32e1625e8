/*
 * Wraps an image as its original bytes, source path and a display thumbnail, each raising change
 * notifications. FromFile reads the file once, tries a frame decode that shrinks wide images, and
 * falls back to a full BitmapImage decode if that throws.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mitevan.CredentialProvisioning.Client.Data;

public class CredentialImage : ObservableObject
{
    
    public CredentialImage()
    {

    }

    private System.Windows.Media.ImageSource _thumbnail;
    public System.Windows.Media.ImageSource Thumbnail
    {
        get => _thumbnail;
        set => SetProperty(ref _thumbnail, value);
    }

    private byte[] _originalBytes;
    public byte[] OriginalBytes {
        get => _originalBytes;
        set => SetProperty(ref _originalBytes, value);
    }
    
    private string _originalPath;
    public string OriginalPath {
        get => _originalPath;
        set => SetProperty(ref _originalPath, value);
    }

    // Load an image and create a small thumbnail, use less memory
    public static CredentialImage FromFile(string path)
    {
        // An empty path or a missing file yields null rather than an exception.
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return null;

        // Read original bytes to preserve original image
        var bytes = File.ReadAllBytes(path);

        BitmapSource thumb = null;
        // Only decoding is guarded; errors from reading the file above reach the caller.
        try
        {
            using (var stream = new MemoryStream(bytes))
            {
                var frame = BitmapFrame.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);

                if (frame != null)
                {
                    // Resize to small thumbnail if it's big enough 
                    if (frame.Width > 256)
                    {
                        // A 1024-wide image gives scale 0.25, so the thumbnail is 256 wide with
                        // its height scaled alike.
                        double scale = 256.0 / frame.Width;
                        var transformed = new TransformedBitmap();
                        transformed.BeginInit();
                        transformed.Source = frame;
                        transformed.Transform = new ScaleTransform(scale, scale);
                        transformed.EndInit();
                        // Freezing makes the bitmap read-only and usable from threads other than
                        // the one that created it.
                        transformed.Freeze();
                        thumb = transformed;
                    }
                    else
                    {
                        frame.Freeze();
                        thumb = frame;
                    }

                    return new CredentialImage { Thumbnail = thumb, OriginalBytes = bytes, OriginalPath = path };
                }
            }
        }
        catch
        {
            // fallback to full decode if the frame-based approach fails
        }

        // The fallback keeps the image at full size, and any exception thrown here is not caught.
        var bmp = new BitmapImage();
        using (var stream = new MemoryStream(bytes))
        {
            bmp.BeginInit();
            // OnLoad decodes during EndInit, so the stream can be disposed right after.
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.UriSource = null;
            bmp.StreamSource = stream;
            bmp.EndInit();
            bmp.Freeze();
        }

        thumb = bmp;

        return new CredentialImage
        {
            Thumbnail = thumb,
            OriginalBytes = bytes,
            OriginalPath = path
        };
    }
}
