/*
 * Builds and checks MD5 signatures. The request signature hashes a fixed request prefix, the data
 * and the seed, and a response is accepted when the same hash with the response prefix matches the
 * given signature.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Assets.Model.Network.GameServer.Utils
{
   public static class SignatureUtils
   {
      #region Constants

      private const string RequestSignaturePreSeed = "REQUEST_SIGNATURE_PRESEED";
      private const string ResponseSignaturePreSeed = "RESPONSE_SIGNATURE_PRESEED";

      #endregion

      #region Public methods

      public static string GenerateRequestSignature(string data, string seed)
      {
         return GetMd5Hash(RequestSignaturePreSeed + data + seed);
      }

      public static bool ValidateResponseSignature(string data, string seed, string signature)
      {
         string recievedDataHash = GetMd5Hash(ResponseSignaturePreSeed + data + seed);
         // This is an exact, case-sensitive comparison with the lowercase hex that GetMd5Hash
         // produces.
         return recievedDataHash == signature;
      }

      public static string GetMd5Hash(this string value)
      {
         var encoder = new UTF8Encoding();
         byte[] bytes = encoder.GetBytes(value);

         var md5Encoder = new MD5CryptoServiceProvider();
         byte[] bytesHashed = md5Encoder.ComputeHash(bytes);

         var result = new StringBuilder();

         foreach (byte singleByte in bytesHashed)
         {
            // Convert.ToString gives lowercase hex without a leading zero, so byte 10 becomes "a"
            // and is padded to "0a"; 16 bytes give 32 characters.
            result.Append(Convert.ToString(singleByte, 16).PadLeft(2, '0'));
         }

         string md5String = result.ToString().PadLeft(32, '0');

         return md5String;
      }

      #endregion
   }
}
