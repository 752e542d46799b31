/*
 * Converts strings to and from Base64 text using DES with the key and vector in DocLibrary.
 * DoSomething takes UTF-8 bytes, encrypts them and Base64-encodes the result, and UndoSomething
 * reverses each step. Each call takes a fresh transform from DocLibrary.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NorvoRa.SerenadeLibrary
{
   	public class StringClass
	{
		public static string UndoSomething(string stringToDecrypt)
		{ 
            byte [] inputByteArray = new byte[stringToDecrypt.Length];
			try {
				// Bad Base64 throws FormatException here and reaches the caller through the
				// rethrow.
				inputByteArray = Convert.FromBase64String(stringToDecrypt);
				MemoryStream ms = new MemoryStream();
				CryptoStream cs = new CryptoStream(ms, DocLibrary.Decryptor, CryptoStreamMode.Write);
				cs.Write(inputByteArray,0,inputByteArray.Length);
				// Emits the final padded block into ms; without it the last bytes would be missing
				// from ToArray.
				cs.FlushFinalBlock();
				Encoding encoding = System.Text.Encoding.UTF8;
				return encoding.GetString(ms.ToArray());
			}
			catch(Exception e) {
                throw e;
			}
		}

		public static string DoSomething(string stringToEncrypt)
		{ 
            byte [] inputByteArray = new byte[stringToEncrypt.Length];
			try {
                inputByteArray = Encoding.UTF8.GetBytes(stringToEncrypt);
				MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, DocLibrary.Encryptor, CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
				cs.FlushFinalBlock();
				return Convert.ToBase64String(ms.ToArray());
			}
			catch(Exception e) {
                throw e;
			}
		}
	}
}
