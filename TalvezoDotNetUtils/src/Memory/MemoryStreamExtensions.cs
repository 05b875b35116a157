/*
 * Saves a MemoryStream's entire contents to a file, creating it or overwriting an existing one.
 */
using System.IO;

namespace Talvezo.DotNet.Utils.Memory
{
    public static class MemoryStreamExtensions
    {
        public static void ToFile(this MemoryStream ms, string fileName)
        {
            using (var file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                // WriteTo copies the whole buffer whatever the position; the seek leaves the
                // stream at its start afterwards.
                ms.Seek(0, SeekOrigin.Begin);
                ms.WriteTo(file);
            }
        }
    }
}
