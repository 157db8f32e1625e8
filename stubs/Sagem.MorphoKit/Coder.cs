// Stand-in for Sagem MorphoKit's template coder, compressor and converter (not served). A template
// here is one format byte, the grid size, then the mean gray level of each cell of a 16 x 16 grid
// laid over the finger image. Only the members the biometric worker calls exist.
using System;
using System.Linq;

namespace Sagem.MorphoKit
{
    public enum TemplateFormat : byte
    {
        PK_COMP = 0,
        PK_FP_TEMPLATE = 1,
        PK_ANSI_378_2004 = 2,
        PK_ISO_FMR = 3,
        PK_COMP_LITE = 4
    }

    public interface ICoderResult
    {
        byte[] Template { get; }
    }

    public interface IConsolidationResult
    {
        bool Success { get; }
        byte[] Template { get; }
    }

    public class Coder
    {
        private const int Grid = 16;

        public ICoderResult Enroll(byte[] image, int width, int height, byte format)
        {
            return new Result { Template = Encode(image, width, height, format) };
        }

        /// <summary>The three presses are averaged into one image before coding; they must have the same size.</summary>
        public IConsolidationResult EnrollConsolidated(byte[] image1, byte[] image2, byte[] image3, int width, int height, byte format)
        {
            var images = new[] { image1, image2, image3 };
            if (width <= 0 || height <= 0 || images.Any(i => i == null || i.Length != width * height))
                return new Result();
            var mean = new byte[width * height];
            for (var i = 0; i < mean.Length; i++)
                mean[i] = (byte)((image1[i] + image2[i] + image3[i]) / 3);
            return new Result { Success = true, Template = Encode(mean, width, height, format) };
        }

        private static byte[] Encode(byte[] image, int width, int height, byte format)
        {
            if (image == null || width < Grid || height < Grid || image.Length != width * height)
                throw new ArgumentException("The image is too small or does not match its size.");
            var template = new byte[2 + Grid * Grid];
            template[0] = format;
            template[1] = Grid;
            for (var gy = 0; gy < Grid; gy++)
                for (var gx = 0; gx < Grid; gx++)
                {
                    int x0 = gx * width / Grid, x1 = (gx + 1) * width / Grid;
                    int y0 = gy * height / Grid, y1 = (gy + 1) * height / Grid;
                    long sum = 0;
                    for (var y = y0; y < y1; y++)
                        for (var x = x0; x < x1; x++)
                            sum += image[y * width + x];
                    template[2 + gy * Grid + gx] = (byte)(sum / ((x1 - x0) * (y1 - y0)));
                }
            return template;
        }

        private class Result : ICoderResult, IConsolidationResult
        {
            public bool Success { get; set; }
            public byte[] Template { get; set; }
        }
    }

    public class TemplateCompressor
    {
        /// <summary>
        /// Keeps the two header bytes and shrinks the cells to fit maxSize bytes, each kept cell the
        /// mean of the cells it stands for. A template that already fits is returned as a copy.
        /// </summary>
        public byte[] Compress(byte[] template, int maxSize)
        {
            if (template == null || template.Length < 2) throw new ArgumentException("Not a template.", nameof(template));
            if (template.Length <= maxSize) return (byte[])template.Clone();
            var cells = template.Length - 2;
            var kept = maxSize - 2;
            var result = new byte[maxSize];
            result[0] = template[0];
            result[1] = template[1];
            for (var i = 0; i < kept; i++)
            {
                int from = i * cells / kept, to = Math.Max(from + 1, (i + 1) * cells / kept);
                var sum = 0;
                for (var j = from; j < to; j++) sum += template[2 + j];
                result[2 + i] = (byte)(sum / (to - from));
            }
            return result;
        }
    }

    public class Converter
    {
        /// <summary>The same cells under the target format's byte.</summary>
        public byte[] Convert(byte[] template, TemplateFormat from, int option, TemplateFormat to)
        {
            if (template == null || template.Length < 2) throw new ArgumentException("Not a template.", nameof(template));
            var result = (byte[])template.Clone();
            result[0] = (byte)to;
            return result;
        }
    }
}
