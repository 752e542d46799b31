/*
 * Converts strings to and from an encrypted Base64 form using transforms supplied by DocLibrary.
 * DoSomething encodes text as UTF-8, writes it through the Encryptor into a memory buffer and
 * returns the bytes as Base64. UndoSomething reverses each step with the Decryptor, so text
 * round-trips only when the two transforms match.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using NorvoRa.UtilityLibrary;

namespace NorvoRa.SerenadeControl
{
    public class StringClass
    {
        public static string UndoSomething(string stringToDecrypt)
            {
                    // A null argument throws NullReferenceException here, before the try block is
                    // entered.
                    byte[] inputArray = new byte[stringToDecrypt.Length];
                    try
                    {
                        // Malformed Base64 makes FromBase64String throw FormatException, which
                        // reaches the caller.
                        inputArray = Convert.FromBase64String(stringToDecrypt);
                        MemoryStream ms = new MemoryStream();
                        CryptoStream cs = new CryptoStream(ms, NorvoRa.SerenadeLibrary.DocLibrary.Decryptor, CryptoStreamMode.Write);
                        cs.Write(inputArray, 0, inputArray.Length);
                        // Pushes any block still buffered in the transform into ms; reading ms
                        // before this call could return truncated output.
                        cs.FlushFinalBlock();
                        return Encoding.UTF8.GetString(ms.ToArray());
                    }
                    catch (Exception exc)
                    {
                        throw exc;
                    }
            }

            public static string DoSomething(string stringToEncrypt)
            {
                    byte[] inputArray = new byte[stringToEncrypt.Length];
                    try
                    {
                        inputArray = Encoding.UTF8.GetBytes(stringToEncrypt);
                        MemoryStream ms = new MemoryStream();
                        CryptoStream cs = new CryptoStream(ms, NorvoRa.SerenadeLibrary.DocLibrary.Encryptor, CryptoStreamMode.Write);
                        cs.Write(inputArray, 0, inputArray.Length);
                        cs.FlushFinalBlock();
                        // Base64 lets the binary output travel as plain text, and UndoSomething
                        // expects exactly this form.
                        return Convert.ToBase64String(ms.ToArray());
                    }
                    catch (Exception exc)
                    {
                        throw exc;
                    }
            }    
    }
}
