/*
 * Sends a Predict call to the Amazon Machine Learning realtime endpoint through a plain
 * HttpClient. The call is signed by hand with AWS Signature Version 4, using BouncyCastle for
 * SHA-256 and HMAC-SHA256. SignInToMachineLearningTest builds the canonical request, hashes it
 * into the string to sign, derives the signing key through a chain of HMACs and sends the result
 * in the Authorization header. The private helpers keep no state and only feed that call.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;
using System.Net.Http.Headers;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using System.Text;

namespace IXTADOR.Shared.Services.AmazonMachineLearning
{
    class MachineLearningNONSDK
    {
        /// <summary>
        /// Its host is written into the canonical request, so it must match the Host header that
        /// HttpClient sends for this URI.
        /// </summary>
        private const string PathToMachineLearningEndPoint = @"https://realtime.machinelearning.us-east-1.amazonaws.com";

        /// <summary>
        /// The key may be a string, taken as UTF-8 bytes, or a byte array; any other type fails the
        /// cast with InvalidCastException. Returns the 32-byte MAC of the UTF-8 message.
        /// </summary>
        public byte[] HashHmacSha256(string tosign, object secret)
        {
            Org.BouncyCastle.Crypto.Macs.HMac mac = new HMac(new Sha256Digest());
            if (secret is string)
            {
                mac.Init(new KeyParameter(Encoding.UTF8.GetBytes((string) secret)));
            }
            else
            {
                mac.Init(new KeyParameter((byte[]) secret));
            }
            var sig = new byte[mac.GetMacSize()];
            var msg = Encoding.UTF8.GetBytes(tosign);
            mac.BlockUpdate(msg, 0, msg.Length);
            mac.DoFinal(sig, 0);
            return sig;
        }

        private byte[] HmacSHA256PCL(String data, byte[] key)
        {
            var buffer = HashHmacSha256(data, key);
            return buffer;
        }

        /// <summary>
        /// Returns the lowercase 64-character hex form of the SHA-256 of the UTF-8 text, the form
        /// the signature uses for payload and canonical request hashes.
        /// </summary>
        private string Sha256Hex(string data)
        {
            var digest = new Sha256Digest();
            var msg = Encoding.UTF8.GetBytes(data);
            digest.BlockUpdate(msg, 0, msg.Length);
            var hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);
            return String.Concat(hash.Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Derives the signing key by chaining HMACs. The first key is "AWS4" plus the given key,
        /// which then signs the date stamp, the region, the service and finally "aws4_request",
        /// each step keyed by the previous output. The scheme fixes this order, and changing any
        /// link yields a signature the service rejects.
        /// </summary>
        private byte[] getPortableClassLibrarySignatureKey(String key, String dateStamp, String regionName, String serviceName)
        {
            String kSecret = "AWS4" + key;

            byte[] kDate = System.Text.Encoding.UTF8.GetBytes(kSecret.ToCharArray());
            byte[] kRegion = HmacSHA256PCL(dateStamp, kDate);
            byte[] kService = HmacSHA256PCL(regionName, kRegion);
            byte[] kSigning = HmacSHA256PCL(serviceName, kService);
            return HmacSHA256PCL("aws4_request", kSigning);
        }

        public async Task<String> SignInToMachineLearningTest()
        {
            string regionName = "us-east-1";
            string serviceName = "machinelearning";
            String dateStamp = String.Concat(DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString("00"), DateTime.Now.Day.ToString("00"));
            string amazonAccesstoken = "YOUR_AWS_ACCESS_KEY_ID";
            String cred = amazonAccesstoken + "/" + dateStamp + "/"
                                + regionName + "/" + serviceName + "/aws4_request";

            string outputCred = Uri.EscapeUriString(cred);
            string XAmzDate = Uri.EscapeUriString(DateTime.UtcNow.ToString("yyyyMMddTHHmmssZ"));
            // The lines are method, path, empty query, each lowercase header ending in a newline,
            // a blank line, the signed header list and the payload hash. The header values must
            // equal those sent below, or the signature will not verify.
            var canonicalRequest = "GET\n/\n\nhost:" + new Uri(PathToMachineLearningEndPoint).Host + "\nx-amz-date:" + XAmzDate + "\nx-amz-target:Predict\n\nhost;x-amz-date;x-amz-target\n" + Sha256Hex(String.Empty);
            var stringToSign = "AWS4-HMAC-SHA256\n" + XAmzDate + "\n" + dateStamp + "/" + regionName + "/" + serviceName + "/aws4_request\n" + Sha256Hex(canonicalRequest);
            var signature = String.Concat(HmacSHA256PCL(stringToSign, getPortableClassLibrarySignatureKey(amazonAccesstoken, dateStamp, regionName, serviceName)).Select(s => s.ToString("x2")));

            string values1 = @"AWS4-HMAC-SHA256 Credential=" + outputCred + ", SignedHeaders=host;x-amz-date;x-amz-target,Signature=" + signature;

            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage
                {
                    RequestUri = new Uri(PathToMachineLearningEndPoint),
                    Method = HttpMethod.Get
                };
                // HTTP header names are case-insensitive, so these mixed-case names still match
                // the lowercase names that were signed.
                request.Headers.Add("x-amz-Date", XAmzDate);
                request.Headers.Add("X-Amz-Target", "Predict");
                request.Headers.Add("Authorization", values1);
                var Result = await client.SendAsync(request);
                // A non-success status throws HttpRequestException carrying only the reason
                // phrase; the body is read only on success.
                if(Result.IsSuccessStatusCode)
                {
                    return await Result.Content.ReadAsStringAsync();
                }
                else
                {
                    throw new HttpRequestException(Result.ReasonPhrase);
                }
            }
        }
    }
}
