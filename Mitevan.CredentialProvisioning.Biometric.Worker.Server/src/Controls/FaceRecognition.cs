/*
 * Finds the first face in an image with an OpenCV Haar cascade and returns its rectangle, or
 * Rectangle.Empty. The cascade is loaded only if the file exists. If loading fails, the classifier
 * stays null and every detection returns Empty.
 */
using System.IO;
using System.Drawing;
using Size = System.Drawing.Size;
using OpenCvSharp;
using OpenCvSharp.Extensions;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls
{
    public class FaceRecognition
    {
        private CascadeClassifier? currentClassifier = null;

        public FaceRecognition(string xmlCascadeFile = "haarcascade_frontalface_alt2.xml")
        {
            try
            {
                if (File.Exists(xmlCascadeFile))
                    currentClassifier = new CascadeClassifier(xmlCascadeFile);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The image is copied to a Bitmap, converted to a Mat and then to grayscale for the
        /// cascade. Each scale step resizes the image by 8%, a hit needs 2 neighbouring detections,
        /// and faces smaller than 10x10 pixels are skipped. Only the first result is kept, and any
        /// error yields Empty.
        /// </summary>
        public Rectangle DetectFace(Image image)
        {
            Rectangle location = Rectangle.Empty;

            if (currentClassifier != null)
            {
                Bitmap? bitmap = null;
                Mat? matImage = null;
                try
                {
                    bitmap = new Bitmap(image);
                    matImage = BitmapConverter.ToMat(bitmap);
                    using (var gray = new Mat())
                    {
                        Cv2.CvtColor(matImage, gray, ColorConversionCodes.BGR2GRAY);
                        var faces = currentClassifier.DetectMultiScale(gray, 1.08, 2,
                            HaarDetectionTypes.ScaleImage, new OpenCvSharp.Size(10, 10));

                        for (int i = 0; i < faces.Length; ++i)
                        {
                            var face = faces[i];
                            location = new Rectangle(face.X, face.Y, face.Width, face.Height);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    bitmap?.Dispose();
                    matImage?.Dispose();
                }

                bitmap = null;
                matImage = null;
            }

            return location;
        }
    }
}
