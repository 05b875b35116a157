/*
 * Stores text in a file encrypted with Rijndael, using the password's UTF-16 bytes directly as
 * both key and IV. Read decrypts and decodes with the same derivation, so it needs the exact
 * password that Write used. Write turns any failure into a false result, while Read lets
 * exceptions reach the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Talvezo.DotNet.WinUtils
{
    public class EncryptedConfig
    {
        public string Read(string path, string password)
        {
            return DecryptFile(path, password);
        }

        public bool Write(string path, string password, string text)
        {
            try
            {
                EncryptFile(path, password, text);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private void EncryptFile(string outputFile, string password, string plainText)
        {
            try
            {
                var encoder = new UnicodeEncoding();
                // UTF-16 gives two bytes per character, so an 8-character password yields a
                // 16-byte key. Rijndael accepts only 16-, 24- or 32-byte keys, and other lengths
                // throw, which makes Write return false.
                byte[] key = encoder.GetBytes(password);

                // FileMode.Create truncates an existing file. A failure after this point can leave
                // the file empty or partly written.
                using (FileStream target = new FileStream(outputFile, FileMode.Create))
                {
                    using (RijndaelManaged rijndael = new RijndaelManaged())
                    {
                        using (CryptoStream encryptor = new CryptoStream(target, rijndael.CreateEncryptor(key, key), CryptoStreamMode.Write))
                        {
                            byte[] bytes = Encoding.UTF8.GetBytes(plainText);
                            encryptor.Write(bytes, 0, bytes.Length);
                            // Closing the CryptoStream writes the final padded block, which must
                            // happen before the file stream is closed.
                            encryptor.Close();
                            target.Close();
                        }
                    }
                }
            }
            catch (Exception) { throw; }
        }

        private string DecryptFile(string inputFile, string password)
        {
            var encoder = new UnicodeEncoding();
            // A different password gives different key bytes, so decryption then throws or yields
            // other text.
            byte[] key = encoder.GetBytes(password);

            string content;

            using (FileStream source = new FileStream(inputFile, FileMode.Open))
            {
                using (RijndaelManaged rijndael = new RijndaelManaged())
                {
                    using (CryptoStream decryptor = new CryptoStream(source, rijndael.CreateDecryptor(key, key), CryptoStreamMode.Read))
                    {
                        using (MemoryStream copyStream = new MemoryStream())
                        {
                            int data;
                            // Copies the decrypted bytes one at a time until ReadByte signals the
                            // end with -1.
                            while ((data = decryptor.ReadByte()) != -1)
                            {
                                copyStream.WriteByte((byte)data);
                            }

                            // Decodes with UTF-8, which matches the encoding that EncryptFile used
                            // for the plain text.
                            content = Encoding.UTF8.GetString(copyStream.ToArray());
                            copyStream.Close();
                            decryptor.Close();
                            source.Close();
                        }
                    }
                }
            }

            return content;
        }
    }
}
