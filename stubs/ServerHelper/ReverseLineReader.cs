// Stand-in for Mitevan.ServerHelper.ReverseLineReader (the maker's ServerHelper library, not served):
// yields the lines of a text file from the last to the first, reading the file backwards in blocks.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Mitevan.ServerHelper
{
    public class ReverseLineReader : IEnumerable<string>
    {
        private const int BlockSize = 4096;
        private readonly string _path;

        public ReverseLineReader(string path)
        {
            _path = path;
        }

        public IEnumerator<string> GetEnumerator()
        {
            // The file may still be open for writing by the logger.
            using (var stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var pending = new List<byte>();
                var position = stream.Length;
                var buffer = new byte[BlockSize];
                var first = true;
                while (position > 0)
                {
                    var count = (int)System.Math.Min(BlockSize, position);
                    position -= count;
                    stream.Seek(position, SeekOrigin.Begin);
                    var read = 0;
                    while (read < count)
                        read += stream.Read(buffer, read, count - read);
                    for (var i = count - 1; i >= 0; i--)
                    {
                        if (buffer[i] == (byte)'\n')
                        {
                            // A newline that ends the file closes no line.
                            if (!(first && pending.Count == 0))
                                yield return Decode(pending);
                            pending.Clear();
                        }
                        else
                        {
                            pending.Add(buffer[i]);
                        }
                        first = false;
                    }
                }
                if (pending.Count > 0)
                    yield return Decode(pending);
            }
        }

        private static string Decode(List<byte> reversed)
        {
            var bytes = reversed.ToArray();
            System.Array.Reverse(bytes);
            return Encoding.UTF8.GetString(bytes).TrimEnd('\r');
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
