// The password the device stand-in signs a directory token with and the directory stand-in checks
// (linked into both projects): HMAC-SHA256 of "token:time" under the key both hold.
using System;
using System.Security.Cryptography;
using System.Text;

namespace RadioDirectory
{
    public static class AirablePassword
    {
        const string Key = "BRATAZA streaming board key";

        public static string Compute(string token, long time)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Key)))
            {
                byte[] sum = hmac.ComputeHash(Encoding.UTF8.GetBytes(token + ":" + time));
                return BitConverter.ToString(sum, 0, 16).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
