/*
 * Returns the SHA-256 digest of the string's UTF-8 bytes as hex. Each of the 32 bytes becomes two
 * lowercase digits, giving 64 characters.
 */
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class Protector 
{

    public static string sha256(string str)
    {
        SHA256Managed crypt = new SHA256Managed();
        StringBuilder hash = new StringBuilder();

        byte[] bytes = crypt.ComputeHash(Encoding.UTF8.GetBytes(str), 0, Encoding.UTF8.GetByteCount(str));

        foreach (byte theByte in bytes)
        {
            hash.Append(theByte.ToString("x2"));
        }

        return hash.ToString().ToLower();
    }



}
