/*
 * Wraps one shared Rijndael cipher in CBC mode, keyed from a UTF-8 string. Init must run first;
 * Encrypt and Decrypt then convert strings to and from Base64.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;

public class DACrypto {
    private static string _key;
	private static byte[] _keyData;
	private static RijndaelManaged myRijndael;

    public DACrypto () {
		
    }

	public static void Init(string key) {
		myRijndael = new RijndaelManaged();
		myRijndael.Padding = PaddingMode.PKCS7;
		myRijndael.Mode = CipherMode.CBC;
		_key = key;
        // The UTF-8 byte count must be 16, 24 or 32, because the Key setter rejects other sizes.
        _keyData = Encoding.UTF8.GetBytes(_key);
		myRijndael.Key = _keyData;

        myRijndael.GenerateIV();        
	}

#region	Encryption
    public static string Encrypt(string input) {
        int ivLength = myRijndael.IV.Length;
        string ivPadding = string.Empty;
        for (int i = 0; i < ivLength; ++i) {
            ivPadding += "x";
        }
        // Decrypt uses whatever IV the instance currently holds, and in CBC only the first block
        // depends on the IV, so this filler block takes up any mismatch. Example: "abc" grows to
        // 19 bytes, PKCS7 pads it to 32, and Base64 turns that into 44 characters.
        input = ivPadding + input;
        byte[] plainText = Encoding.UTF8.GetBytes(input);
	    myRijndael.GenerateIV();
	    ICryptoTransform transform = myRijndael.CreateEncryptor();
	    byte[] cipherText = transform.TransformFinalBlock(plainText, 0, plainText.Length);
	    transform.Dispose();
		return Convert.ToBase64String (cipherText, 0, cipherText.Length);
	}
#endregion

#region Decryption
    public static string Decrypt(string input) {        
		byte[] cipherText = Convert.FromBase64String(input);
		ICryptoTransform transform = myRijndael.CreateDecryptor();
        byte[] plainText = transform.TransformFinalBlock(cipherText, 0, cipherText.Length);
        transform.Dispose();
        int ivLength = myRijndael.IV.Length;
        return Encoding.UTF8.GetString(plainText, ivLength, plainText.Length - ivLength);
	}
#endregion
}
