/*
 * Turns an Arguments object into XML and writes it to a file, reads such a file back into an
 * Arguments object, and encrypts or decrypts whole files with AES-256 in CBC mode (RijndaelManaged
 * with a 128-bit block). Every cipher path derives its key and IV from the two static fields in
 * the same order, so a file written by one method can be read back by another. The public entry
 * points report success as 0 and failure as 1, or return null for a failed read, instead of
 * throwing. The XML methods report errors in message boxes and the file cipher methods write them
 * to the console. When no path is given, the XML file is placed under a fixed name in the
 * application's startup folder.
 */
namespace MelneRa.Common.EncryptDecrypt
{
    using System;
    using System.Text;
    using MelneRa.Common.Args;
    using System.Windows.Forms;
    using System.IO;
    using System.Security.Cryptography;
    using System.Xml.Serialization;
    using MelneRa.Logger;
    public class EncryptDecryptXML
    {
        /// <summary>
        /// Password fed to Rfc2898DeriveBytes in every cipher path; changing it makes files
        /// encrypted earlier undecryptable here.
        /// </summary>
        private static string encryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
        /// <summary>
        /// Used as salt only through its decimal text encoded as UTF-16, so eight digits give 16
        /// salt bytes. Both the value and that encoding must stay the same for decryption to
        /// reproduce the key.
        /// </summary>
        private static int salt = 12345678;

        /// <summary>
        /// Serializes and then writes. Returns 0 only when the XML string is non-empty and the
        /// write reports 0, and 1 otherwise, including for any exception. An empty xmlFilePath
        /// selects the default path.
        /// </summary>
        public static int ConvertArgumentsObjectToEncryptedXMLFile(Arguments callerArgs, string xmlFilePath = "")
        {
            try
            {
                // On failure the helper shows a message box and returns an empty string, so the
                // check below turns that into status 1.
                string xmlSerString = EncryptDecryptXML.ConvertArgumentsObjectToXMLSerString(callerArgs);

                if (xmlSerString != null && xmlSerString != "")
                {
                    // The encrypt argument is not passed, so it keeps its default of false and the
                    // file is written as plain UTF-8 XML.
                    int status = EncryptDecryptXML.CreateEncryptedXMLFileFromString(xmlSerString, xmlFilePath);
                    if (status == 0)
                    {
                        return 0;
                    }
                    return 1;
                }
                return 1;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns the XML text of callArgs, or an empty string if serialization throws. The
        /// serializer is built outside the try, so an exception from its constructor reaches the
        /// caller.
        /// </summary>
        internal static string ConvertArgumentsObjectToXMLSerString(Arguments callArgs)
        {
            // Construct an instance of the XmlSerializer with the type
            // of object that is being serialized.
            XmlSerializer mySerializer = new XmlSerializer(typeof(Arguments));
            string xmlString = "";
            try
            {
                using (MemoryStream memStream = new MemoryStream())
                {
                    if (callArgs == null)
                    {
                        //No Arguments Object was passed, let's just send in a plain Arguments Object
                        callArgs = new Arguments();
                    }
                    mySerializer.Serialize(memStream, callArgs);
                    // Serialize leaves the position at the end of the stream; without rewinding,
                    // ReadToEnd would return an empty string.
                    memStream.Position = 0L;
                    xmlString = (new StreamReader(memStream)).
                                                ReadToEnd();
                }
            }
            catch (InvalidOperationException e) { MessageBox.Show("ConvertArgumentsObjectToXMLSerString(): InvalidOperationException Exception error.\nMessage: " + e.Message, "Encrypt", MessageBoxButtons.OK, MessageBoxIcon.Hand); }
            catch (ArgumentNullException e) { MessageBox.Show("ConvertArgumentsObjectToXMLSerString(): ArgumentNullException Exception error.\nMessage: " + e.Message, "Encrypt", MessageBoxButtons.OK, MessageBoxIcon.Hand); }
            catch (ArgumentException e) { MessageBox.Show("ConvertArgumentsObjectToXMLSerString(): ArgumentException Exception error.\nMessage: " + e.Message, "Encrypt", MessageBoxButtons.OK, MessageBoxIcon.Hand); }
            catch (Exception e) { MessageBox.Show("ConvertArgumentsObjectToXMLSerString(): Exception error.\nMessage: " + e.Message, "Encrypt", MessageBoxButtons.OK, MessageBoxIcon.Hand); }

            // After any caught exception this is still the initial empty string.
            return xmlString;
        }

        /// <summary>
        /// Writes xmlString to destPath, replacing any existing file because of FileMode.Create.
        /// Returns 0 on success and 1 on any exception. With encrypt left false the bytes are
        /// written unencrypted.
        /// </summary>
        internal static int CreateEncryptedXMLFileFromString(string xmlString, string destPath = "", bool encrypt = false)
        {
            try
            {
                // Only the empty string selects the default; a null destPath reaches FileStream,
                // which throws, so the method returns 1.
                if (destPath == "")
                {
                    string startupPath = Application.StartupPath;
                    destPath = startupPath + "\\TelriRoRecoveryUpdateParams.xml";
                }
                if (encrypt)
                {
                    // Salt bytes come from the decimal string in UTF-16, for example eight digits
                    // become 16 bytes, and the default iteration count is used. Every method in
                    // this class derives this way.
                    DeriveBytes rgb = new Rfc2898DeriveBytes(EncryptDecryptXML.encryptionKey, System.Text.Encoding.Unicode.GetBytes(EncryptDecryptXML.salt.ToString()));

                    using (SymmetricAlgorithm encAlg = new RijndaelManaged())
                    {
                        encAlg.BlockSize = 128;
                        encAlg.KeySize = 256;

                        // 256 >> 3 gives a 32-byte key and 128 >> 3 gives a 16-byte IV. The derive
                        // stream continues between calls, so the key is bytes 0–31 and the IV is
                        // bytes 32–47. Swapping these two lines anywhere would change both values.
                        encAlg.Key = rgb.GetBytes(encAlg.KeySize >> 3);
                        encAlg.IV = rgb.GetBytes(encAlg.BlockSize >> 3);
                        encAlg.Mode = CipherMode.CBC;

                        // The usings are disposed in reverse order, so the CryptoStream closes
                        // first and flushes its final padded block into the file before the file
                        // stream closes.
                        using (FileStream fsEnc = new FileStream(destPath, FileMode.Create))
                        using (ICryptoTransform encryptor = encAlg.CreateEncryptor())
                        using (CryptoStream csEncrypt = new CryptoStream(fsEnc, encryptor, CryptoStreamMode.Write))
                        {
                            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(xmlString);
                            using (MemoryStream msImparm = new MemoryStream(bytes))
                            {
                                int data;
                                while ((data = msImparm.ReadByte()) != -1)
                                {
                                    csEncrypt.WriteByte((byte)data);
                                }
                            }
                        }
                    }
                }
                else
                {
                    //Encryption of XML File not wanted. Just write to the file.
                    using (FileStream fsEnc = new FileStream(destPath, FileMode.Create))
                    {
                        // The UTF-8 bytes are copied to the file unchanged.
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(xmlString);
                        using (MemoryStream msImparm = new MemoryStream(bytes))
                        {
                            int data;
                            while ((data = msImparm.ReadByte()) != -1)
                            {
                                fsEnc.WriteByte((byte)data);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Encrypts the whole of srcFile into destFile. Returns 0 when the destination was opened
        /// and no exception occurred, and 1 otherwise; errors are printed to the console.
        /// </summary>
        public static int EncryptZipFile(string srcFile, string destFile)
        {
            int status = 0;
            bool writtenOut = false;
            try
            {
                //DERIVING THE KEY AND INIT VECTOR
                DeriveBytes rgb = new Rfc2898DeriveBytes(EncryptDecryptXML.encryptionKey, System.Text.Encoding.Unicode.GetBytes(EncryptDecryptXML.salt.ToString()));
                using (SymmetricAlgorithm encAlg = new RijndaelManaged())
                {
                    encAlg.BlockSize = 128;
                    encAlg.KeySize = 256;

                    encAlg.Key = rgb.GetBytes(encAlg.KeySize >> 3);
                    encAlg.IV = rgb.GetBytes(encAlg.BlockSize >> 3);
                    encAlg.Mode = CipherMode.CBC;

                    using (ICryptoTransform encryptor = encAlg.CreateEncryptor())
                    using (FileStream encr = new FileStream(srcFile, FileMode.Open))
                    {
                        // The entire source is held in one array sized to the file length before
                        // the destination is opened.
                        byte[] source = new byte[encr.Length];
                        encr.Read(source, 0, (int)encr.Length);

                        // FileMode.Create truncates an existing destFile. If an exception happens
                        // after this point, the file is left empty or partly written while the
                        // method returns 1.
                        using (FileStream destStream = new FileStream(destFile, FileMode.Create, FileAccess.Write))
                        using (CryptoStream csEncrypt = new CryptoStream(destStream, encryptor, CryptoStreamMode.Write))
                        {
                            // Set just before writing, so it records that the destination was
                            // created; an exception after this still returns 1 through the catch.
                            writtenOut = true;
                            // PKCS7 padding, the RijndaelManaged default, rounds the output up to
                            // the next multiple of 16. A 20-byte file becomes 32 bytes, and a
                            // 32-byte file becomes 48.
                            csEncrypt.Write(source, 0, (int)encr.Length);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Both the message and the full exception text go to the console; unlike the XML
                // methods, no dialog is shown.
                string errorStr = "";
                errorStr = ex.ToString();
                string ExceptionErrorStr = "";
                ExceptionErrorStr = ex.Message;
                Console.WriteLine(ExceptionErrorStr);
                Console.WriteLine(errorStr);

                return 1;
            }
            //If written out, the the process was successful
            if (writtenOut)
            {
                return status;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Reverse of EncryptZipFile; it gives back the original bytes only because it derives the
        /// same key and IV in the same order.
        /// </summary>
        public static int DecryptZipFile(string srcFile, string destFile)
        {
            int status = 0;
            bool writtenOut = false;
            try
            {
                //DERIVING THE KEY AND INIT VECTOR
                DeriveBytes rgb = new Rfc2898DeriveBytes(EncryptDecryptXML.encryptionKey, System.Text.Encoding.Unicode.GetBytes(EncryptDecryptXML.salt.ToString()));
                using (SymmetricAlgorithm encAlg = new RijndaelManaged())
                {
                    encAlg.BlockSize = 128;
                    encAlg.KeySize = 256;

                    encAlg.Key = rgb.GetBytes(encAlg.KeySize >> 3);
                    encAlg.IV = rgb.GetBytes(encAlg.BlockSize >> 3);
                    encAlg.Mode = CipherMode.CBC;

                    // Despite its name, this variable holds the decryptor.
                    using (ICryptoTransform encryptor = encAlg.CreateDecryptor())
                    using (FileStream encr = new FileStream(srcFile, FileMode.Open))
                    {
                        byte[] source = new byte[encr.Length];
                        encr.Read(source, 0, (int)encr.Length);

                        using (FileStream destStream = new FileStream(destFile, FileMode.Create, FileAccess.Write))
                        using (CryptoStream csEncrypt = new CryptoStream(destStream, encryptor, CryptoStreamMode.Write))
                        {
                            writtenOut = true;
                            csEncrypt.Write(source, 0, (int)encr.Length);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string errorStr = "";
                errorStr = ex.ToString();
                string ExceptionErrorStr = "";
                ExceptionErrorStr = ex.Message;
                Console.WriteLine(ExceptionErrorStr);
                Console.WriteLine(errorStr);
                return 1;
            }
            //If written out, the the process was successful
            if (writtenOut)
            {
                return status;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Reads the file into an Arguments object, decrypting it first when encrypt is true.
        /// Returns null after showing a message box on any caught failure.
        /// </summary>
        public static Arguments DecryptToArgumentsObject(string srcXMLFilePath, bool encrypt = false)
        {
            // Existence is checked only for the default path; a missing explicit path shows up as
            // a FileNotFoundException in the catches below.
            if (srcXMLFilePath == null || srcXMLFilePath == "")
            {
                String startupPath = Application.StartupPath;
                srcXMLFilePath = startupPath + "\\TelriRoRecoveryUpdateParams.xml";
                if (!File.Exists(srcXMLFilePath))
                {
                    MessageBox.Show("Unable to decrypt XML file. Ivalid file path.",
                                                "Decrypt Arguments",
                                                MessageBoxButtons.OK,
                                                MessageBoxIcon.Hand);
                    return null;
                }
            }

            Arguments resultsArgs = null;
            bool errorHappened = false;
            try
            {
                // Because resultsArgs already holds a fresh object here, the errorHappened check
                // at the end is what makes a failure return null rather than a blank Arguments.
                resultsArgs = new Arguments();
                // Construct an instance of the XmlSerializer with the type 
                // of object that is being deserialized.
                XmlSerializer mySerializer = new XmlSerializer(typeof(Arguments));
                // The flag must match how the file was written.
                // ConvertArgumentsObjectToEncryptedXMLFile writes plain XML, so reading that file
                // with encrypt true fails in padding or parsing.
                if (encrypt)
                {
                    //DERIVING THE KEY AND INIT VECTOR
                    DeriveBytes rgb = new Rfc2898DeriveBytes(EncryptDecryptXML.encryptionKey, System.Text.Encoding.Unicode.GetBytes(EncryptDecryptXML.salt.ToString()));
                    using (SymmetricAlgorithm encAlg = new RijndaelManaged())
                    {
                        encAlg.BlockSize = 128;
                        encAlg.KeySize = 256;

                        encAlg.Key = rgb.GetBytes(encAlg.KeySize >> 3);
                        encAlg.IV = rgb.GetBytes(encAlg.BlockSize >> 3);
                        encAlg.Mode = CipherMode.CBC;

                        using (FileStream fsEncr = new FileStream(srcXMLFilePath, FileMode.Open))
                        using (ICryptoTransform decryptor = encAlg.CreateDecryptor())
                        using (CryptoStream csDecrypt = new CryptoStream(fsEncr, decryptor, CryptoStreamMode.Read))
                        {
                            // The whole file is decrypted into memory and rewound before
                            // Deserialize, so parsing starts at the first decrypted byte.
                            MemoryStream msArgs = new MemoryStream();
                            int data;
                            while ((data = csDecrypt.ReadByte()) != -1)
                            {
                                msArgs.WriteByte((byte)data);
                            }
                            msArgs.Position = 0L;

                            resultsArgs = (Arguments)mySerializer.Deserialize(msArgs);
                        }
                    }
                }
                else
                {
                    // Plain branch: the file bytes are buffered into memory as they are and parsed
                    // the same way.
                    using (FileStream fsEncr = new FileStream(srcXMLFilePath, FileMode.Open))
                    {
                        MemoryStream msArgs = new MemoryStream();
                        int data;
                        int count = 0;
                        while ((data = fsEncr.ReadByte()) != -1)
                        {
                            msArgs.WriteByte((byte)data);
                            count++;
                        }
                        msArgs.Position = 0L;
                        resultsArgs = (Arguments)mySerializer.Deserialize(msArgs);
                    }
                }
            }
            catch (NotSupportedException e) { errorHappened = true; MessageBox.Show("DecryptToArgumentsObject(): NotSupportedException Exception error.\nMessage: " + e.Message, "Encrypt", MessageBoxButtons.OK, MessageBoxIcon.Hand); }
            catch (ObjectDisposedException e) { errorHappened = true; MessageBox.Show("DecryptToArgumentsObject(): ObjectDisposedException Exception error.\nMessage: " + e.Message, "Encrypt", MessageBoxButtons.OK, MessageBoxIcon.Hand); }
            catch (ArgumentOutOfRangeException e) { errorHappened = true; MessageBox.Show("DecryptToArgumentsObject(): ArgumentOutOfRangeException Exception error.\nMessage: " + e.Message, "Encrypt", MessageBoxButtons.OK, MessageBoxIcon.Hand); }
            catch (PathTooLongException e) { errorHappened = true; MessageBox.Show("DecryptToArgumentsObject(): PathTooLongException Exception error.\nMessage: " + e.Message, "Encrypt", MessageBoxButtons.OK, MessageBoxIcon.Hand); }
            catch (System.Security.SecurityException e) { errorHappened = true; MessageBox.Show("DecryptToArgumentsObject(): SecurityException Exception error.\nMessage: " + e.Message, "Encrypt", MessageBoxButtons.OK, MessageBoxIcon.Hand); }
            catch (ArgumentNullException e) { errorHappened = true; MessageBox.Show("DecryptToArgumentsObject(): ArgumentNullException Exception error.\nMessage: " + e.Message, "Encrypt", MessageBoxButtons.OK, MessageBoxIcon.Hand); }
            catch (FileNotFoundException e) { errorHappened = true; MessageBox.Show("DecryptToArgumentsObject(): FileNotFoundException Exception error.\nMessage: " + e.Message, "Encrypt", MessageBoxButtons.OK, MessageBoxIcon.Hand); }
            catch (IOException e) { errorHappened = true; MessageBox.Show("DecryptToArgumentsObject(): IOException Exception error.\nMessage: " + e.Message, "Encrypt", MessageBoxButtons.OK, MessageBoxIcon.Hand); }
            catch (ArgumentException e) { errorHappened = true; MessageBox.Show("DecryptToArgumentsObject(): ArgumentException Exception error.\nMessage: " + e.Message, "Encrypt", MessageBoxButtons.OK, MessageBoxIcon.Hand); }
            catch (Exception e)
            {
                // Malformed XML, reported by Deserialize as InvalidOperationException, and
                // CryptographicException from a wrong key both end up here. The more specific
                // catches above must stay before their base types.
                errorHappened = true;
                MessageBox.Show("DecryptToArgumentsObject(): Exception error during decrypt: " + e.Message,
                                        "Decrypt XML File",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Hand);
            }
            // Discards any partly filled object so callers only need to test for null.
            if (errorHappened)
            {
                resultsArgs = null;
            }
            return resultsArgs;
        }

        /// <summary>
        /// Decrypts the file with the shared key and IV and returns the plaintext as a string.
        /// Nothing is caught, so I/O and cryptographic exceptions reach the caller.
        /// </summary>
        private static string DecryptToString(string srcXMLFilePath)
        {
            string resString = "";
            //DERIVING THE KEY AND INIT VECTOR
            DeriveBytes rgb = new Rfc2898DeriveBytes(EncryptDecryptXML.encryptionKey, System.Text.Encoding.Unicode.GetBytes(EncryptDecryptXML.salt.ToString()));
            using (SymmetricAlgorithm encAlg = new RijndaelManaged())
            {
                encAlg.BlockSize = 128;
                encAlg.KeySize = 256;

                encAlg.Key = rgb.GetBytes(encAlg.KeySize >> 3);
                encAlg.IV = rgb.GetBytes(encAlg.BlockSize >> 3);
                encAlg.Mode = CipherMode.CBC;

                XmlSerializer mySerializer = new XmlSerializer(typeof(Arguments));
                // FileMode.Open throws FileNotFoundException to the caller if the file is missing.
                using (FileStream fsDecr = new FileStream(srcXMLFilePath, FileMode.Open))
                using (ICryptoTransform decryptor = encAlg.CreateDecryptor())
                using (CryptoStream csDecrypt = new CryptoStream(fsDecr, decryptor, CryptoStreamMode.Read))
                {
                    MemoryStream msArgs = new MemoryStream();
                    int data;
                    while ((data = csDecrypt.ReadByte()) != -1)
                    {
                        msArgs.WriteByte((byte)data);
                    }
                    msArgs.Position = 0L;

                    // StreamReader detects the encoding from a byte order mark and otherwise reads
                    // UTF-8, matching the UTF-8 bytes this class writes.
                    StreamReader sReader = new StreamReader(msArgs);
                    resString = sReader.ReadToEnd();
                }
            }
            return resString;
        }
    }
}
