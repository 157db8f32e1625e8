// Stand-in for OpenCvSharp.Extensions.BitmapConverter (not served): converts between an OpenCV Mat
// and a System.Drawing Bitmap by encoding to BMP on one side and decoding on the other.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        /// <summary>A new Bitmap holding the pixels of the Mat (gray, BGR or BGRA).</summary>
        public static Bitmap ToBitmap(this Mat src)
        {
            Cv2.ImEncode(".bmp", src, out var bytes);
            using (var stream = new MemoryStream(bytes))
            using (var decoded = new Bitmap(stream))
            {
                // Copied so the Bitmap does not depend on the stream.
                return new Bitmap(decoded);
            }
        }

        /// <summary>A new 3-channel BGR Mat holding the pixels of the Bitmap.</summary>
        public static Mat ToMat(this Bitmap src)
        {
            using (var stream = new MemoryStream())
            {
                src.Save(stream, ImageFormat.Bmp);
                return Cv2.ImDecode(stream.ToArray(), ImreadModes.Color);
            }
        }
    }
}
