/*
 * On Start, fills a 32-byte key and a 16-byte IV from a cryptographic random source and logs both
 * as Base64.
 */
using System.Security.Cryptography;
using UnityEngine;

public class KeyGenerator : MonoBehaviour
{
    void Start()
    {
        byte[] key = new byte[32]; // AES-256 = 32 Bytes
        byte[] iv = new byte[16];  // AES IV = 16 Bytes

        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(key);
            rng.GetBytes(iv);
        }

        Debug.Log("🔑 AES Key (Base64): " + System.Convert.ToBase64String(key));
        Debug.Log("🧊 AES IV  (Base64): " + System.Convert.ToBase64String(iv));
    }
}
