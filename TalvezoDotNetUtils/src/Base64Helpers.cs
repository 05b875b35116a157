/*
 * Converts between bytes and Base64 text, either as whole values or file to file in fixed-size
 * chunks. Base64UrlEncode swaps '+' and '/' for '-' and '_' and can drop the '=' padding.
 * Base64UrlDecode restores the padding and the standard alphabet, then calls the framework
 * decoder. The chunked encoder writes standard Base64 after an optional raw magic prefix. The
 * chunked decoder skips that many leading characters and passes each chunk through
 * Base64UrlDecode, so it reads both the standard and the URL-safe alphabet.
 */
using Talvezo.DotNet.Utils.IO;
using System;
using System.IO;
using System.Text;

namespace Talvezo.DotNet.Utils
{
    //https://en.wikipedia.org/wiki/Base64
    public static class Base64Helpers
    {
        /// <summary>
        /// Converts a given binary array to base64 encoded string so it can be safely
        /// passed in POST/GET without incurring a httpRequestValidation error
        /// </summary>
        /// <param name="bytes">bytes array ot encode</param>
        /// <param name="trimEnd">if true, trim trailing '='</param>
        /// <returns>Base64Url encoded string (+ and / are escaped)</returns>
        public static string Base64UrlEncode(byte[] bytes, bool trimEnd = false)
        {
            // adjust the output size to account for trailing bytes
            // that will be padded with = apparently
            var padding = (bytes.Length + 2) / 3 * 4;
            // Every 3 input bytes become 4 characters, and a partial group still takes 4, so 4
            // bytes give (4+2)/3*4 = 8 characters and an empty array gives 0 and an empty string.
            var output = new char[padding];

            Convert.ToBase64CharArray(bytes, 0, bytes.Length, output, 0);

            var len = padding;
            if (trimEnd)
            {
                // A trailing group of 1 byte carries two '=' and a group of 2 bytes carries one,
                // so 4 bytes go from 8 to 6 characters and 5 bytes from 8 to 7; a length that is a
                // multiple of 3 loses nothing.
                switch (bytes.Length % 3)
                {
                    case 1:
                        len -= 2;
                        break;

                    case 2:
                        len -= 1;
                        break;
                }
            }

            // replace + with - and / with _ to make URL safe
            for (var i = 0; i < len; i++)
            {
                switch (output[i])
                {
                    case '+':
                        output[i] = '-';
                        break;

                    case '/':
                        output[i] = '_';
                        break;
                }
            }
            // The string is cut to len, so any '=' still in the array past that point is not
            // returned.
            return new string(output, 0, len);
        }

        public static byte[] Base64UrlDecode(string s)
        {
            char[] s2;
            // Input whose length is 2 or 3 over a multiple of 4 gets the missing '=' appended,
            // e.g. 6 characters become 8; a remainder of 1 gets no padding and is left to the
            // framework decoder to accept or reject.
            switch (s.Length % 4) // Pad with trailing '='s
            {
                case 2: s2 = new char[s.Length + 2]; s2[s.Length] = '='; s2[s.Length + 1] = '='; break; // Two pad chars
                case 3: s2 = new char[s.Length + 1]; s2[s.Length] = '='; break; // One pad char
                default: s2 = new char[s.Length]; break; // No pad chars in this case
            }

            // reverse replace + with - and / with _ to make URL safe
            for (var i = 0; i < s.Length; i++)
            {
                // Each character is copied with '-' and '_' mapped back to '+' and '/'; the pad
                // slots past s.Length were filled above and are not touched here.
                switch (s[i])
                {
                    case '-':
                        s2[i] = '+';

                        break;

                    case '_':
                        s2[i] = '/';
                        break;

                    default:
                        s2[i] = s[i];
                        break;
                }
            }
            return Convert.FromBase64CharArray(s2, 0, s2.Length); // Standard base64 decoder
        }

        /// <summary>
        /// Reads the binary file in chunkSize blocks and appends the Base64 text of each block, so
        /// memory holds one block whatever the file size.
        /// </summary>
        public static void EncodeFileToBase64InChunks(string inputBinaryFile, string outputBase64File, int chunkSize = 192 * 1024, byte[] fileEncryptionMagic = null)
        {
            // Ensure chunkSize is a multiple of 3 for valid Base64 encoding
            if (chunkSize % 3 != 0)
            {
                // A multiple of 3 lets each full block encode with no '=' inside it, so the joined
                // output matches one Base64 string of the whole file; the default 196608 bytes
                // encode to 262144 characters.
                throw new ArgumentException($"Chunk size must be a multiple of {3} for Base64 encoding.", nameof(chunkSize));
            }

            using (var inputStream = FilesUtils.OpenReadOnlyStream(inputBinaryFile))
            using (var outputStream = FilesUtils.CreateStream(outputBase64File))
            using (var writer = new BinaryWriter(outputStream, Encoding.UTF8))
            {
                if (fileEncryptionMagic != null)
                {
                    // The magic bytes are written raw, with no length prefix, ahead of the Base64
                    // text.
                    writer.Write(fileEncryptionMagic, 0, fileEncryptionMagic.Length);
                }
                var binaryBuffer = new byte[chunkSize];
                int bytesRead;

                while ((bytesRead = inputStream.Read(binaryBuffer, 0, binaryBuffer.Length)) > 0)
                {
                    var encoded = Convert.ToBase64String(binaryBuffer, 0, bytesRead);
                    var encodedBytes = Encoding.UTF8.GetBytes(encoded);
                    // BinaryWriter.Write of a byte array emits just those bytes, so after the
                    // magic the file holds plain ASCII Base64.
                    writer.Write(encodedBytes);
                }
            }
        }

        public static void DecodeFileFromBase64InChunks(string inputBase64File, string outputBinaryFile, int chunkSize = 256 * 1024, byte[] fileEncryptionMagic = null)
        {
            using (var inputStream = FilesUtils.OpenReadOnlyStream(inputBase64File))
            using (var outputStream = FilesUtils.CreateStream(outputBinaryFile))
            {
                DecodeFileFromBase64InChunks(inputStream, outputStream, chunkSize, fileEncryptionMagic);
            }
        }

        public static void DecodeFileFromBase64InChunks(Stream inputBase64Stream, Stream outputBinaryStream, int chunkSize = 256 * 1024, byte[] fileEncryptionMagic = null)
        {
            // Ensure chunkSize is valid for Base64 decoding
            if (chunkSize % 4 != 0)
            {
                // Each 4 characters decode to 3 bytes, so the default 262144-character chunk gives
                // 196608 bytes, matching the encoder's default block.
                throw new ArgumentException($"Chunk size must be a multiple of {4} for Base64 decoding.", nameof(chunkSize));
            }
            // Rewinding requires a seekable input and always reads from its start; disposing the
            // StreamReader below also closes this input stream.
            inputBase64Stream.Position = 0;
            using (var reader = new StreamReader(inputBase64Stream))
            {
                if (fileEncryptionMagic != null)
                {
                    var headerBuf = new char[fileEncryptionMagic.Length];
                    // The header is only read past, not compared with the magic, and it is counted
                    // in characters taken from the StreamReader.
                    if (reader.Read(headerBuf, 0, fileEncryptionMagic.Length) != fileEncryptionMagic.Length)
                        throw new InvalidOperationException("File too short to contain a valid magic header.");
                }
                var base64Buffer = new char[chunkSize]; // Read Base64 chunks
                int bytesRead;
                var leftover = string.Empty;

                while ((bytesRead = reader.Read(base64Buffer, 0, base64Buffer.Length)) > 0)
                {
                    // Characters that did not fill a 4-character group last time are put in front,
                    // e.g. 2 left over plus 262144 read gives 262146, of which 262144 are decoded
                    // and 2 are carried forward.
                    var chunk = leftover + new string(base64Buffer, 0, bytesRead);
                    // Decode in valid 4-character multiples
                    var validLength = (chunk.Length / 4) * 4;
                    var base64Complete = chunk.Substring(0, validLength);
                    leftover = chunk.Substring(validLength);

                    try
                    {
                        // Base64UrlDecode accepts both alphabets, so output from
                        // EncodeFileToBase64InChunks and URL-safe text both decode here.
                        var decodedBytes = Base64UrlDecode(base64Complete);
                        outputBinaryStream.Write(decodedBytes, 0, decodedBytes.Length);
                    }
                    catch (FormatException)
                    {
                        throw; // Propagate exception for further handling
                    }
                }

                // Decode leftover characters if any
                if (!string.IsNullOrEmpty(leftover))
                {
                    try
                    {
                        // At most 3 characters remain here; Base64UrlDecode pads a remainder of 2
                        // or 3 to a full group.
                        var decodedBytes = Base64UrlDecode(leftover);
                        outputBinaryStream.Write(decodedBytes, 0, decodedBytes.Length);
                    }
                    catch (FormatException)
                    {
                        throw;
                    }
                }
            }
        }
    }
}
