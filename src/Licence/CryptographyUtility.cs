/*
 * Converts strings to Base64 text encrypted with TripleDES, and back, using a key derived from one
 * constant. Encrypt takes the UTF-8 bytes, encrypts them in a single final-block call and returns
 * Base64. Decrypt undoes those steps, so both methods must keep the same key derivation, mode and
 * padding for a round trip.
 */
using System;
using ZALRIVIO.Licence;
using System.Text;

using System.Security.Cryptography;

namespace ZALRIVIO.Licence
{
  public sealed class CryptographyUtility
  {
    private const string KeyForEncryption = "REPLACE_WITH_ENCRYPTION_KEY";

    public static string Encrypt(string toEncrypt)
    {
        byte[] keyArray;
        byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);

        MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
        // MD5 gives 16 bytes, which TripleDES accepts as a two-part key.
        keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(KeyForEncryption));
        
        TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
        tdes.Key = keyArray;
        tdes.Mode = CipherMode.ECB;
        // PKCS7 pads to a multiple of 8 bytes, so 5 input bytes become 8 bytes of ciphertext and 8
        // input bytes become 16.
        tdes.Padding = PaddingMode.PKCS7;

        ICryptoTransform cTransform = tdes.CreateEncryptor();
        byte[] resultArray =
          cTransform.TransformFinalBlock(toEncryptArray, 0,
          toEncryptArray.Length);
        return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        
    }

    public static string Decrypt(string toDecrypt)
    {
      // Null or empty input returns an empty string instead of throwing.
      if (!string.IsNullOrEmpty(toDecrypt))
      {
        byte[] keyArray;
        // Input that is not valid Base64 throws a FormatException here.
        byte[] toDecryptArray = Convert.FromBase64String(toDecrypt);

        MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
        keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(KeyForEncryption));


        TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
        tdes.Key = keyArray;
        tdes.Mode = CipherMode.ECB;
        tdes.Padding = PaddingMode.PKCS7;

        ICryptoTransform cTransform = tdes.CreateDecryptor();
        byte[] resultArray =
          cTransform.TransformFinalBlock(toDecryptArray, 0,
          toDecryptArray.Length);
        return UTF8Encoding.UTF8.GetString(resultArray);
      }

      return string.Empty;
    }
  }
}
