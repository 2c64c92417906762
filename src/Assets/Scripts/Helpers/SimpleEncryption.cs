/*
 * Encrypts strings with AES using a key and IV held in the class and returns "ENC:" followed by
 * the Base64 ciphertext. Decrypt requires that prefix and undoes the same steps in reverse.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class SimpleEncryption
{
    // ⚠️ Replace with your own key! (32 characters for AES-256)
    private static readonly byte[] Key = Encoding.UTF8.GetBytes("REPLACE_WITH_32_CHAR_SECRET_KEY!");

    // ⚠️ Always 16 bytes (AES block size)
    private static readonly byte[] IV = Encoding.UTF8.GetBytes("1234567890123457");

    private const string Prefix = "ENC:";

    public static string Encrypt(string plainText)
    {
        // Null and empty input both throw, so an empty string cannot be encrypted.
        if (string.IsNullOrEmpty(plainText))
            throw new ArgumentNullException(nameof(plainText));

        using Aes aes = Aes.Create();
        aes.Key = Key;
        aes.IV = IV;
        aes.Padding = PaddingMode.PKCS7;

        var encryptor = aes.CreateEncryptor();

        byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
        // The whole input goes through one final-block call, and PKCS7 pads it to the next
        // multiple of 16 bytes, so 20 bytes of UTF-8 become 32 bytes of ciphertext.
        byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

        return Prefix + Convert.ToBase64String(cipherBytes);
    }

    public static string Decrypt(string encryptedText)
    {
        if (string.IsNullOrEmpty(encryptedText))
            throw new ArgumentNullException(nameof(encryptedText));

        if (!encryptedText.StartsWith(Prefix))
            throw new InvalidOperationException("❗ Encrypted string does not have valid prefix");

        // Strips the four prefix characters before decoding the Base64.
        string base64 = encryptedText.Substring(Prefix.Length);

        byte[] cipherBytes = Convert.FromBase64String(base64);

        using Aes aes = Aes.Create();
        aes.Key = Key;
        aes.IV = IV;
        aes.Padding = PaddingMode.PKCS7;

        var decryptor = aes.CreateDecryptor();

        // A wrong key or damaged data can throw here while the padding is checked, and callers
        // such as ClientIdentityManager catch that.
        byte[] plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);

        return Encoding.UTF8.GetString(plainBytes);
    }
}
