/*
 * Hashes the first signing certificate of the running Android app with SHA-1 through Java interop
 * and compares the digest byte by byte with a fingerprint built from twenty constants.
 * CheckPackageSign goes from UnityPlayer's current activity to its package manager and package
 * info, reads the signatures array, digests the first entry, and passes both arrays to
 * CompareBytes, which requires equal length and equal bytes.
 */
using UnityEngine;

namespace Plugins.Utils
{
    public class AndroidSignChecker
    {
        public static bool CheckPackageSign()
        {
            // Flag passed to getPackageInfo so that the returned info carries the signatures array
            // read below.
            const int GetSignatures = 64;
            using (AndroidJavaClass contextClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject context = contextClass.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaObject packageManager = context.Call<AndroidJavaObject>("getPackageManager"))
            using (AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", context.Call<string>("getPackageName"), GetSignatures))
            {
                AndroidJavaObject[] signatures = packageInfo.Get<AndroidJavaObject[]>("signatures");
                // An app with no signature entries fails the check instead of indexing past the
                // end.
                if (signatures.Length < 1)
                {
                    return false;
                }

                // Only the first certificate is hashed; any further entries are disposed but never
                // compared.
                byte[] signature = signatures[0].Call<byte[]>("toByteArray");
                bool result;
                using (AndroidJavaClass messageDigestClass = new AndroidJavaClass("java.security.MessageDigest"))
                {
                    // SHA-1 yields 20 bytes, matching the length of the expected fingerprint, so
                    // CompareBytes reaches its byte loop.
                    using(AndroidJavaObject messageDigest = messageDigestClass.CallStatic<AndroidJavaObject>("getInstance", "SHA1", "BC"))
                    {
                        messageDigest.Call("update", new object[] {signature});
                        byte[] fingerprint = messageDigest.Call<byte[]>("digest");
                        result = CompareBytes(fingerprint, GetFingerPrint());
                    }
                }

                // Each signature wrapper holds a Java reference, so they are disposed once the
                // digest is taken.
                foreach (var v in signatures)
                    v.Dispose();
                return result;
            }
        }

        
        #region Junk
        //=== actual fingerprint
        const byte Part1 = 0x87;
        const byte Part2 = 0xc8;
        const byte Part3 = 0x39;
        const byte Part4 = 0x44;
        const byte Part5 = 0x89;
        const byte Part6 = 0xd4;
        const byte Part7 = 0x70;
        const byte Part8 = 0xf6;
        const byte Part9 = 0xd5;
        const byte Part10 = 0x6b;
        const byte Part11 = 0x6a;
        const byte Part12 = 0x9a;
        const byte Part13 = 0x1b;
        const byte Part14 = 0x5d;
        const byte Part15 = 0xf8;
        const byte Part16 = 0xea;
        const byte Part17 = 0x53;
        const byte Part18 = 0x52;
        const byte Part19 = 0x95;
        const byte Part20 = 0x14;
        
        
        /// <summary>
        /// Builds a new 20-byte array from the constants on every call, in order Part1 to Part20.
        /// </summary>
        private static byte[] GetFingerPrint()
        {
            return new byte[20]{
                Part1, Part2, Part3, Part4, Part5, Part6, Part7, Part8,
                Part9, Part10, Part11, Part12, Part13, Part14, Part15, Part16,
                Part17, Part18, Part19, Part20
            };
        }
        #endregion
        private static bool CompareBytes(byte[] src, byte[] control)
        {
            // A length mismatch is logged and fails; for example, a 32-byte digest against the
            // 20-byte control returns false.
            if (src.Length != control.Length)
            {
                Debug.LogErrorFormat("Invalid length {0} != {1}", src.Length, control.Length);
                return false;
            }

            // Returns false at the first differing byte, so true means every position matched.
            for (int i = 0; i < src.Length; i++)
            {
                if (src[i] != control[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
