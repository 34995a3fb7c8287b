using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Velnetec.Lib.General
{

    /// <summary>
    /// Questa classe serve a gestire delle stringhe in modo da renderle difficilmente decodificabili all'esterno del progetto
    /// </summary>
    public class ManageStringHelper
    {
        /// <summary>
        /// Each StringComposed property concatenates single characters taken from
        /// ReturnSecStringArray. StringComposed0 is part of the AES key material, so its indices
        /// must stay stable for stored ciphertext to remain readable.
        /// </summary>
        public static string StringComposed0
        {
            get
            {
                string s = "";
                // SubstringInArray returns an empty string for an element index past the array,
                // but throws for a character index past the element's length.
                string[] arrString = ReturnSecStringArray();
                //
                s += GlobalTools.SubstringInArray(arrString, 15, 0, 1);
                s += GlobalTools.SubstringInArray(arrString, 8, 5, 1);
                s += GlobalTools.SubstringInArray(arrString, 6, 7, 1);
                s += GlobalTools.SubstringInArray(arrString, 21, 2, 1);
                return s;
            }
        }
        public static string StringComposed1
        {
            get
            {
                string s = "";
                string[] arrString = ReturnSecStringArray();
                //
                s += GlobalTools.SubstringInArray(arrString, 20, 5, 1);
                s += GlobalTools.SubstringInArray(arrString, 14, 4, 1);
                return s;
            }
        }
        public static string StringComposed2
        {
            get
            {
                string s = "";
                string[] arrString = ReturnSecStringArray();
                //
                s += GlobalTools.SubstringInArray(arrString, 9, 0, 1);
                s += GlobalTools.SubstringInArray(arrString, 17, 0, 1);
                s += GlobalTools.SubstringInArray(arrString, 20, 0, 1);
                return s;
            }
        }
        public static string StringComposed3
        {
            get
            {
                string s = "";
                string[] arrString = ReturnSecStringArray();
                //
                s += GlobalTools.SubstringInArray(arrString, 11, 0, 1);
                s += GlobalTools.SubstringInArray(arrString, 0, 1, 1);
                return s;
            }
        }

        // Questa stringa è usata come "salt" per le chiamate a Rfc2898DeriveBytes.
        private static byte[] _salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        public static string TransformStringAES(string plainText, string sSecString)
        {
            string sOut = null;
            // A null or empty text or key returns the input unchanged, so callers get plaintext
            // back with no error.
            if (string.IsNullOrEmpty(plainText) || string.IsNullOrEmpty(sSecString))
                sOut = plainText;
            else
            {
                RijndaelManaged aesAlg = null;
                try
                {   // Stringa di chiave aumentata artificialmente 
                    // Key material is StringComposed0 followed by sSecString, with _salt and the
                    // default iteration count. ReTransformStringAES must derive the key the same
                    // way, or stored values no longer decrypt.
                    Rfc2898DeriveBytes strChiaveAumentata = new Rfc2898DeriveBytes(StringComposed0 + sSecString, _salt);

                    // Create a RijndaelManaged object with the specified key and IV.
                    aesAlg = new RijndaelManaged();
                    // KeySize is in bits, so a 256-bit default asks Rfc2898DeriveBytes for 32
                    // bytes. The IV is not derived: RijndaelManaged generates a fresh one, so the
                    // same input encrypts differently on each call.
                    aesAlg.Key = strChiaveAumentata.GetBytes(aesAlg.KeySize / 8);

                    // Create an encryptor to perform the stream transform.
                    ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                    // Create the streams used for encryption. 
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        // Prepend the IV
                        msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, sizeof(int));
                        msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);

                        // The CryptoStream and StreamWriter must be disposed before
                        // msEncrypt.ToArray(), because disposing writes the final padded block.
                        // Reading the buffer inside the using block would drop the tail of the
                        // ciphertext.
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            swEncrypt.Write(plainText);

                        // Output layout is Base64 of [4-byte IV length in BitConverter byte
                        // order][IV][ciphertext]. ReadByteArray expects exactly this prefix.
                        sOut = Convert.ToBase64String(msEncrypt.ToArray());
                    }
                }
                finally
                {
                    // Clear the RijndaelManaged object.
                    if (aesAlg != null)
                        aesAlg.Clear();
                }
            }
            return sOut;
        }

        public static string ReTransformStringAES(string sInputText, string sSecString)
        {
            string sOut = null;
            // A null or empty input or key is returned as is, mirroring TransformStringAES.
            if (string.IsNullOrEmpty(sInputText) || string.IsNullOrEmpty(sSecString))
                sOut = sInputText;
            else
            {
                RijndaelManaged aesAlg = null;
                try
                {   // Stringa di chiave aumentata artificialmente 
                    Rfc2898DeriveBytes strChiaveAumentata = new Rfc2898DeriveBytes(StringComposed0 + sSecString, _salt);

                    // Input that is not valid Base64 throws FormatException here. It is not
                    // caught, and neither are decryption failures from a wrong key.
                    byte[] cipherText = Convert.FromBase64String(sInputText);

                    using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                    {
                        // Create a RijndaelManaged object with the specified key and IV.
                        aesAlg = new RijndaelManaged();
                        // The key must come from the same Rfc2898DeriveBytes inputs as in
                        // TransformStringAES, and it is set before the IV is read from the stream.
                        aesAlg.Key = strChiaveAumentata.GetBytes(aesAlg.KeySize / 8);
                        // Get the initialization vector from the encrypted stream
                        aesAlg.IV = ReadByteArray(msDecrypt);

                        // Create a decrytor to perform the stream transform.
                        ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                        // Create the streams used for decryption. 
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            // Read the decrypted bytes from the decrypting stream and place them in a string.
                            sOut = srDecrypt.ReadToEnd();
                    }
                }
                finally
                {
                    // Clear the RijndaelManaged object.
                    if (aesAlg != null)
                        aesAlg.Clear();
                }
                return sOut;
            }
            return sOut;
        }

        /* ******************************************** PRIVATE FUNCTIONS ******************************************* */
        private static byte[] ReadByteArray(Stream s)
        {
            // Reads the length-prefixed block written by TransformStringAES: a 4-byte count in
            // BitConverter order, then that many bytes. The stream is left positioned at the
            // ciphertext.
            byte[] rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
                throw new System.SystemException("Stream did not contain properly formatted byte array");

            // A negative length from a corrupt prefix fails when the array is allocated. A short
            // stream fails on the check below.
            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
                throw new System.SystemException("Did not read byte array properly");

            return buffer;
        }

        /// <summary>
        /// Questa è la funzione che contiene il setup dei dati da dare in pasto (insieme alla SecString) alle chiavi di codifica
        /// <para>Nel caso se ne vogliano cambiare degli elementi, bisogna, ovviamente, aggiornare anche le funzioni che usano questi dati.</para>
        /// </summary>
        public static string[] ReturnSecStringArray()
        {
            // A new array is built on every call. The StringComposed properties pick single
            // characters by element and character index, so changing any entry or order they use
            // changes the derived AES keys.
            string[] sSecStringArray = new string[25];
            //
            sSecStringArray[0] = "0123456789";
            sSecStringArray[1] = "Anatra";
            sSecStringArray[2] = "Barbagianni";
            sSecStringArray[3] = "Cinghiale";
            sSecStringArray[4] = "Daino";
            sSecStringArray[5] = "Elefante";
            sSecStringArray[6] = "Farfalla";
            sSecStringArray[7] = "Gatto";
            sSecStringArray[8] = "Halibut";
            sSecStringArray[9] = "Iena";
            sSecStringArray[10] = "Lontra";
            sSecStringArray[11] = "Marmotta";
            sSecStringArray[12] = "Nasello";
            sSecStringArray[13] = "Ornitorinco";
            sSecStringArray[14] = "Puzzola";
            sSecStringArray[15] = "Quaglia";
            sSecStringArray[16] = "Rospo";
            sSecStringArray[17] = "Salamandra";
            sSecStringArray[18] = "Toro";
            sSecStringArray[19] = "Upupa";
            sSecStringArray[20] = "Vombato";
            sSecStringArray[21] = "Zanzara";
            sSecStringArray[22] = "Alce2345";
            sSecStringArray[23] = "Ghiottone8901";
            sSecStringArray[24] = "Maiale67";
            //
            return sSecStringArray;
        }

    }

}
