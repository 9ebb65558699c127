using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Security.Cryptography;
using System.Net;
using System.Collections.Generic;

namespace simpleCustomerInstall
{
    /// <summary>
    /// This let's us reveal and hide secret content that has been base 64'ed for network transport.
    /// Also, shows off one quick way to use Rijndael for encryption.
    /// </summary>

    public class HideAndSeek
    {
        /// <summary> (not safe for URLs)
        /// Encrypts a string
        /// </summary>
        /// <param name="plain">Source string to be encrypted</param>
        /// <param name="key">Password / Key to encrypt against / with</param>
        /// <returns>Base 64 representation of encrypted cipher-text</returns>
        public static string Hide(string plain, string key)
        {
            // Any failure, such as a null plain or key, returns an empty string. Encrypting an
            // empty plain still yields 24 characters, so an empty result always means failure.
            try
            {
                Rijndael myRijndael = Rijndael.Create();
                byte[] keyBytes = Encoding.Unicode.GetBytes(key);
                MD5 md5 = new MD5CryptoServiceProvider();

                // The MD5 digest is 16 bytes, which fits both the AES-128 key and the 128-bit
                // block IV. The same bytes are used for both, so equal plain and key always give
                // equal cipher text. Reveal must derive them the same way from the UTF-16 key
                // text.
                byte[] realKey = md5.ComputeHash(keyBytes);

                myRijndael.Key = realKey;
                myRijndael.IV = realKey;

                // Create the plaintext and ciphertext streams
                byte[] plainBytes = Encoding.Unicode.GetBytes(plain);
                MemoryStream msCipher = new MemoryStream();
                CryptoStream encStream = new CryptoStream(msCipher, myRijndael.CreateEncryptor(), CryptoStreamMode.Write);

                //  Pass data through the crypto stream and accumulate in the cipher text string
                encStream.Write(plainBytes, 0, plainBytes.Length);
                // This writes the padded last block. Without it msCipher lacks the final block and
                // Reveal fails its padding check.
                encStream.FlushFinalBlock();

                // Example: a 3-character plain is 6 UTF-16 bytes, padded to one 16-byte block,
                // giving 24 base64 characters.
                return Convert.ToBase64String(msCipher.ToArray());
            }
            catch (Exception)
            {
                return "";
            }

        }

        /// <summary>
        /// Decrypts a base64 representation of encrypted text
        /// </summary>
        /// <param name="cipher">Encrypted and base64'd string</param>
        /// <param name="key">Your password/key for decrypting</param>
        /// <returns>Plain-text of the encrypted string</returns>
        public static string Reveal(string cipher, string key)
        {
            // Bad base64, a wrong key and bad padding all return an empty string. The cipher must
            // come from Hide with the same key.
            try
            {

                // First take the incoming ciphertext and convert it from base64 into bytes
                byte[] cipherBytes = Convert.FromBase64String(cipher);

                // Create a rijndael and setup a key
                Rijndael myRijndael = Rijndael.Create();
                byte[] keyBytes = Encoding.Unicode.GetBytes(key);

                MD5 md5 = new MD5CryptoServiceProvider();

                byte[] realKey = md5.ComputeHash(keyBytes);

                Array.Resize(ref realKey, 16);

                myRijndael.Key = realKey;
                myRijndael.IV = realKey;

                // Setup a reverser (decryptor) and a stream, pass the cipher bytes through the decryption stream
                MemoryStream msPlain = new MemoryStream();
                CryptoStream decStream = new CryptoStream(msPlain, myRijndael.CreateDecryptor(), CryptoStreamMode.Write);

                decStream.Write(cipherBytes, 0, cipherBytes.Length);
                // With a wrong key the last block usually fails the padding check here, so the
                // method returns an empty string.
                decStream.FlushFinalBlock();

                // Process as UTF-16 string and return the result
                return Encoding.Unicode.GetString(msPlain.ToArray());
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 
        /// Encrypts a string with salt - salt is a time stamp here, so the delivered base64 string varies with each call, even for the same string/key combination.
        /// 
        /// Produces no-url-safe data as the encryption method results in '+' and '/' characters that are illegal for randomly placing into a URI string.
        /// 
        /// ALL OTHER characters are of the base64 set.
        /// 
        /// </summary>
        /// <param name="plain">Source string to be encrypted</param>
        /// <param name="key">Password / Key to encrypt against / with</param>
        /// <returns>Base 64 representation of encrypted cipher-text</returns>
        public static string SaltyHide(string plain, string key)
        {
            try
            {
                DateTime timeArg = DateTime.Now;
                timeArg = timeArg.ToLocalTime();
                // SaltyReveal removes everything through the first "After", so the time prefix
                // must not contain that word. The user text may contain it, because it comes
                // later.
                return Hide(timeArg.ToString() + "After" + plain, key);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <param name="cipher">Encrypted and base64'd string that was produced by SALTY HIDE ONLY</param>
        /// <param name="key">Your password/key for decrypting</param>
        /// <returns>Plain-text of the encrypted string</returns>
        public static string SaltyReveal(string cipher, string key)
        {
            try
            {
                // A failed Reveal gives an empty string, which has no marker and is returned as
                // is.
                string plainTxt = Reveal(cipher, key);


                // Text without the marker is returned whole, so plain Hide output that lacks
                // "After" also reads correctly.
                if (!plainTxt.Contains("After"))
                {
                    return plainTxt;
                }

                // Example: "1/2/2000 3:04:05 PMAfterhello" gives "hello". Only the first marker is
                // cut.
                return plainTxt.Substring(plainTxt.IndexOf("After") + ("After").Length);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 
        /// Decrypts a base64 representation of encrypted text and returns a binary stream of the cleartext.
        /// 
        /// </summary>
        /// <param name="cipher">Encrypted and base64'd string</param>
        /// <param name="key">Your password/key for decrypting</param>
        /// <returns>MemoryStream containing cleartext</returns>
        public static MemoryStream Reveal2(Stream cipher, string key)
        {
            // The input is the ASCII base64 text from Hide2. The key is ASCII-encoded here but
            // UTF-16 in Hide/Reveal, so the two method pairs cannot read each other's output.
            try
            {
                //create derived key
                byte[] keyBytes = System.Text.Encoding.ASCII.GetBytes(key);
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] realKey = md5.ComputeHash(keyBytes);

                //make rijndael encryptor
                Rijndael myRijndael = Rijndael.Create();
                myRijndael.Key = realKey;
                myRijndael.IV = realKey;
                myRijndael.Padding = PaddingMode.PKCS7;

                //take incoming stream, decrypt it, and copy contents into backstream
                MemoryStream cipherText = new MemoryStream();
                CopyTo(cipher, cipherText);
                cipherText.Position = 0;
                // This reverses Hide2 step by step: base64 text to cipher bytes, then decryption,
                // leaving gzip data.
                MemoryStream compressedPlain = new MemoryStream(ReadAllBytes(new CryptoStream(new MemoryStream(Convert.FromBase64String(Encoding.ASCII.GetString(cipherText.ToArray()))) { Position = 0 }, myRijndael.CreateDecryptor(), CryptoStreamMode.Read)));
                compressedPlain.Position = 0;

                // Decompression must come after decryption, because Hide2 compresses before it
                // encrypts.
                GZipStream decZippedBytes = new GZipStream(compressedPlain, CompressionMode.Decompress, false);

                MemoryStream realDecZippedBytes = new MemoryStream();
                CopyTo(decZippedBytes, realDecZippedBytes);
                realDecZippedBytes.Position = 0;

                //skip past the date string - search for the sentinel character
                try
                {
                    int temp;
                    // Hide2's prefix is a decimal number, possibly with a '-', followed by 'a'.
                    // Digits and '-' never equal 'a', so the first 'a' ends the prefix.
                    do
                    {
                        temp = realDecZippedBytes.ReadByte();
                    } while (temp != 'a' && temp != -1);

                    // If there is no 'a' there is no prefix, so the stream is rewound and returned
                    // whole.
                    if (temp == -1)
                    {
                        realDecZippedBytes.Position = 0;
                    }
                }
                catch
                {
                    //above is just an optimization to skip past the date string that will come out the front
                    //it's okay if there's not one that conforms to what we think (makes it not a hard-dependency)
                    realDecZippedBytes.Position = 0;
                }

                //clean up before returning
                MemoryStream plainStream = new MemoryStream();
                // Copying starts at the current position, which leaves the prefix out.
                CopyTo(realDecZippedBytes, plainStream);
                plainStream.Position = 0;

                return plainStream;
            }
            catch (Exception)
            {
                // Returns null on any failure. Reveal2s then fails on ToArray and returns an empty
                // string.
                return null;
            }
        }



        /// <summary>
        /// 
        /// Encrypts a string
        /// 
        /// </summary>
        /// <param name="plain">Source string to be encrypted</param>
        /// <param name="key">Password / Key to encrypt against / with</param>
        /// <returns>stream of encrypted cipher-text</returns>
        public static MemoryStream Hide2(Stream plain, string key)
        {
            try
            {
                //create derived key
                byte[] keyBytes = System.Text.Encoding.ASCII.GetBytes(key);
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] realKey = md5.ComputeHash(keyBytes);

                //make rijndael encryptor
                Rijndael myRijndael = Rijndael.Create();
                myRijndael.Key = realKey;
                myRijndael.IV = realKey;
                myRijndael.Padding = PaddingMode.PKCS7;

                //convert string into bytes
                string dateString = DateTime.Now.ToBinary() + "a";

                byte[] dateBytes = System.Text.Encoding.ASCII.GetBytes(dateString);

                MemoryStream plainStream = new MemoryStream();
                plainStream.Write(dateBytes, 0, dateBytes.Length);
                // plain is read from its current position to its end.
                CopyTo(plain, plainStream);

                plainStream.Position = 0;

                byte[] plainBytes = plainStream.ToArray();

                MemoryStream compressedPlainText = new MemoryStream();
                GZipStream zipCompressor = new GZipStream(compressedPlainText, CompressionMode.Compress, false);
                zipCompressor.Write(plainBytes, 0, plainBytes.Length);
                // The gzip trailer is only written on Close, so Close must come before ToArray.
                // ToArray still works after the MemoryStream is closed.
                zipCompressor.Close();
                byte[] encodableBytes = compressedPlainText.ToArray();

                // Create the plaintext and ciphertext streams
                MemoryStream msCipher = new MemoryStream();

                // Pass data through the crypto stream and accumulate in the cipher text string
                CryptoStream encStream = new CryptoStream(msCipher, myRijndael.CreateEncryptor(), CryptoStreamMode.Write);
                encStream.Write(encodableBytes, 0, encodableBytes.Length);
                encStream.FlushFinalBlock();
                encStream.Close();

                String base64EncodedCipher = Convert.ToBase64String(msCipher.ToArray());

                // Returns ASCII base64 bytes at position 0, ready to be posted or passed to
                // Reveal2.
                return new MemoryStream(Encoding.ASCII.GetBytes(base64EncodedCipher)) { Position = 0 };
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// 
        /// prefixes text with a date stamp, compresses it with GZip, then encrypts it
        /// Converts Data from utf8 to ascii to base64 finally
        /// returns the base 64 string of the cipher string
        /// 
        /// </summary>
        /// <param name="plain">Source string to be encrypted</param>
        /// <param name="key">Password / Key to encrypt against / with</param>
        /// <returns>Base 64 representation of encrypted cipher-text</returns>
        public static string Hide2s(string plain, string key)
        {
            try
            {
                // Reveal2s decodes UTF-8, matching this encoding.
                MemoryStream plainStream = new MemoryStream(Encoding.UTF8.GetBytes(plain));
                plainStream.Position = 0;
                MemoryStream cipherStream = Hide2(plainStream, key);
                plainStream.Close();
                // Hide2 returns null on failure. ToArray then throws and the catch returns an
                // empty string.
                return Encoding.ASCII.GetString(cipherStream.ToArray());
            }
            catch (Exception)
            {
                return "";
            }
        }


        /// <summary>
        /// 
        /// Decrypts a base64 string containing a gzipped cipher (trimmed of date) and returns the plaintext equivalent
        /// 
        /// converts base64 to ascii to utf8 in that order as part of the process
        /// </summary>
        /// <param name="cipher">Encrypted and base64'd string</param>
        /// <param name="key">Your password/key for decrypting</param>
        /// <returns>Plain-text of the encrypted string</returns>
        public static string Reveal2s(string cipher, string key)
        {
            try
            {
                MemoryStream cipherStream = new MemoryStream(Encoding.ASCII.GetBytes(cipher));
                cipherStream.Position = 0;
                MemoryStream realStream = Reveal2(cipherStream, key);
                cipherStream.Close();
                return Encoding.UTF8.GetString(realStream.ToArray());
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// '.', '-' and '_' never occur in base64, so UrlUnsafe reverses this exactly. Example:
        /// "a+b/c=" becomes "a.b-c_".
        /// </summary>
        public static string UrlSafe(string unsafeBase64String)
        {
            return unsafeBase64String.Replace('+', '.').Replace('/', '-').Replace('=', '_');

        }

        public static string UrlUnsafe(string stringChangedByUrlSafe)
        {
            return stringChangedByUrlSafe.Replace('.', '+').Replace('-', '/').Replace('_', '=');

        }

        /// <summary>
        /// Keys and values must not contain "[]", or BrokenDeSerialize splits them apart. Example:
        /// {a:1} becomes "ver1[]a[]1".
        /// </summary>
        public static string BrokenSerialize(Dictionary<string, string> dict)
        {
            string versionMarker = "ver1";

            foreach (string key in dict.Keys)
            {
                versionMarker += "[]" + key + "[]" + dict[key];
            }

            return versionMarker;
        }

        public static Dictionary<string, string> BrokenDeSerialize(string ser)
        {
            Dictionary<string, string> returnable = new Dictionary<string, string>();

            // Input without the prefix gives an empty dictionary, not an error.
            if (!ser.StartsWith("ver1"))
            {
                return returnable;
            }

            string[] tokens = ser.Split(new String[] { "[]" }, StringSplitOptions.None);

            // Token 0 is "ver1" and pairs start at index 1. A key with no value makes tokens[i +
            // 1] throw, and Add throws on a duplicate key.
            for (int i = 1; i < tokens.Length; i += 2)
            {
                returnable.Add(tokens[i], tokens[i + 1]);
            }

            return returnable;
        }

        /// <summary>
        /// Returns the first "[n]" with n of 1 or more that appears in no key or value. Example: if
        /// a value contains "[1]", the result is "[2]".
        /// </summary>
        public static string StringNotInTheDictionary(Dictionary<string, string> dict)
        {
            int counter = 0;

            string returnable = "[" + counter + "]";

            bool found = false;

            while (!found)
            {
                counter++;
                returnable = "[" + counter + "]";

                found = true;

                foreach (string key in dict.Keys)
                {
                    if (key.Contains(returnable) || dict[key].Contains(returnable))
                    {
                        found = false;
                        break;
                    }
                }
            }


            return returnable;
        }

        public static string Wrap(Dictionary<string, string> dict)
        {
            string wrap = StringNotInTheDictionary(dict);
            // The marker never contains '$', so Unwrap finds it before the first '$'. Example:
            // {a:b} becomes "[1]$1$[1]a[1]b" before encoding.
            string returnable = wrap + "$1$";

            foreach (string key in dict.Keys)
            {
                returnable += wrap + key + wrap + dict[key];
            }

            return Convert.ToBase64String(Encoding.Unicode.GetBytes(returnable));
        }

        public static Dictionary<string, string> Unwrap(string serialized)
        {
            byte[] retBytes = Convert.FromBase64String(serialized);
            string toTokenize = Encoding.Unicode.GetString(retBytes);

            string[] wrapTokens = toTokenize.Split('$');

            // Raised when the decoded text has no '$', so no marker and version can be read.
            if (wrapTokens.Length < 2)
            {
                //couldn't find wrap in location we expected
                throw new Exception("Broken hash wrapping - cannot recover contents");
            }
            else if (wrapTokens[1] != "1")
            {
                throw new Exception("Unknown hash wrapping version - cannot recover contents");
            }

            string wrap = wrapTokens[0];


            // Example: "[1]$1$[1]a[1]b" splits into "", "$1$", "a", "b". Pairs therefore start at
            // index 2, and an empty dictionary leaves exactly two tokens.
            string[] tokens = toTokenize.Split(new String[] { wrap }, StringSplitOptions.None);

            Dictionary<string, string> returnable = new Dictionary<string, string>();

            if (tokens.Length == 2)
            {
                return returnable;
            }

            for (int i = 2; i < tokens.Length; i += 2)
            {
                returnable.Add(tokens[i], tokens[i + 1]);
            }

            return returnable;

        }



        public static byte[] ReadAllBytes(Stream zip)
        {
            int bufferSize = 100;
            byte[] readBuffer = new byte[bufferSize];
            int currentRead = 0;
            int totalRead = 0;


            do
            {
                // Grows the buffer whenever fewer than bufferSize bytes are free, so each Read has
                // room for a full bufferSize. Example: after 100 bytes are read, a 100-byte buffer
                // doubles to 200.
                if (readBuffer.Length < (totalRead + bufferSize))
                {
                    byte[] biggerReadBuffer = new byte[readBuffer.Length * 2];
                    Array.Copy(readBuffer, biggerReadBuffer, readBuffer.Length);

                    readBuffer = biggerReadBuffer;
                }

                currentRead = zip.Read(readBuffer, totalRead, bufferSize);
                totalRead += currentRead;
            } while (currentRead > 0);


            // Trims the result to the bytes actually read. Reading ends only when Read returns 0.
            byte[] readData = new byte[totalRead];

            Array.Copy(readBuffer, readData, totalRead);


            return readData;
        }

        /// <summary>
        /// Copies from input's current position to its end. Neither stream is rewound, so callers
        /// reset Position themselves.
        /// </summary>
        public static void CopyTo(Stream input, Stream output)
        {
            byte[] buffer = new byte[16 * 1024]; // Fairly arbitrary size
            int bytesRead;

            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }

        public static Stream Post(String url, MemoryStream postData)
        {
            try
            {
                Console.WriteLine(" Getting url: " + url);

                WebRequest req = WebRequest.Create(url);
                req.Method = "POST";
                req.ContentType = "text/plain; charset=us-ascii";
                // ContentLength is the full length, but the copy starts at postData's current
                // position. postData must therefore be at position 0.
                req.ContentLength = postData.Length;

                Stream os = req.GetRequestStream();

                CopyTo(postData, os);

                os.Close();

                // A non-success status throws WebException here, so it returns null like any other
                // error. The caller must close the returned stream.
                WebResponse resp = req.GetResponse();

                return resp.GetResponseStream();
            }
            catch (Exception e)
            {
                Console.WriteLine(" Error: " + e.Message);
                return null;
            }
        }

        public class ServiceUserExistRequest
        {
            public bool TestDB;
            public string CandidateUserName;
            public ServiceUserExistRequest()
            {
                // TestDB defaults to true; a caller must clear it explicitly.
                this.TestDB = true;

                this.CandidateUserName = "";
            }
        }

        public class ServiceUserExistResponse
        {
            public bool Success;
            public string ErrorDescription;
            public bool Exists;

            public ServiceUserExistResponse()
            {
                // A default response reports success with Exists false.
                this.Success = true;
                this.ErrorDescription = "";
                this.Exists = false;
            }

            public ServiceUserExistResponse(bool success, string error, bool exists)
            {
                this.Success = success;
                this.ErrorDescription = error;
                this.Exists = exists;
            }
        }
    }
}
