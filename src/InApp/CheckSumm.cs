using System;
using System.Security.Cryptography;
using System.Text;

namespace CarScannerXamarinForms.InApp
{
    public static class CheckSumm
    {
        /// <summary>
        /// True when the answer's checksum is the SHA-256 (hex) of the request's package name,
        /// product id and purchase token and the answer's order id and expiry time, joined by "|".
        /// An answer that belongs to another request, or was altered, fails.
        /// </summary>
        public static bool VerifyChecksummV2(Request request, ResponseV2 response)
        {
            if (response?.checksum == null)
                return false;

            string text = string.Join("|", request.packageName, request.productId, request.purchaseToken, response.orderId, response.expirityTime);
            string expected = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
            return string.Equals(expected, response.checksum, StringComparison.OrdinalIgnoreCase);
        }
    }
}
