/*
 * Stand-in for the phone's Unity activity (UnityPlayer.currentActivity): its assets, which are the
 * files in StreamingAssets beside the running program, its UI thread, the game's NativeCrash, and
 * its package manager, whose signature is a self-signed certificate made once by this stand-in.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

namespace Java
{
    public class UnityPlayer
    {
        public static readonly Activity currentActivity = new Activity();
    }

    public class Activity
    {
        public AssetManager getAssets() { return new AssetManager(); }

        public object getResources() { return new object(); }

        /// <summary>
        /// The runnable runs at once on the calling thread. Android posts it to the UI thread
        /// unless the caller is already on that thread.
        /// </summary>
        public void runOnUiThread(AndroidJavaRunnable runnable) { runnable(); }

        public void NativeCrash() { Environment.FailFast("NativeCrash"); }

        public string getPackageName() { return "standin.app"; }

        public PackageManager getPackageManager() { return new PackageManager(); }
    }

    public class AssetManager
    {
        public AssetFileDescriptor openFd(string path)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "StreamingAssets", path);
            if (!File.Exists(file))
            {
                throw new FileNotFoundException(path);
            }
            return new AssetFileDescriptor(file);
        }
    }

    public class AssetFileDescriptor
    {
        private readonly FileDescriptor descriptor;

        public AssetFileDescriptor(string path) { this.descriptor = new FileDescriptor(path); }

        public FileDescriptor getFileDescriptor() { return this.descriptor; }

        /// <summary>
        /// This is always 0 because each asset is its own file here. Android gives the asset's
        /// offset inside the package file.
        /// </summary>
        public long getStartOffset() { return 0; }

        public long getLength() { return new FileInfo(this.descriptor.Path).Length; }

        public void close() { }
    }

    public class FileDescriptor
    {
        public FileDescriptor(string path) { this.Path = path; }

        public string Path { get; }
    }

    public class PackageManager
    {
        public const int GET_SIGNATURES = 64;

        public PackageInfo getPackageInfo(string packageName, int flags)
        {
            return new PackageInfo { signatures = (flags & GET_SIGNATURES) != 0 ? new[] { Signature.Install } : null };
        }
    }

    public class PackageInfo
    {
        public Signature[] signatures;
    }

    public class Signature
    {
        /// <summary>The stand-in install's signing certificate, made once.</summary>
        public static readonly Signature Install = new Signature(MakeCertificate());

        private readonly byte[] der;

        private Signature(byte[] der) { this.der = der; }

        public byte[] toByteArray() { return (byte[])this.der.Clone(); }

        private static byte[] MakeCertificate()
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=Stand-in device", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(25)).RawData;
            }
        }
    }

    /// <summary>Stand-in for java.security.MessageDigest: real digests, the provider is not used.</summary>
    public class MessageDigest
    {
        private readonly IncrementalHash hash;

        private MessageDigest(string algorithm)
        {
            this.hash = IncrementalHash.CreateHash(new HashAlgorithmName(algorithm.Replace("-", string.Empty).ToUpperInvariant()));
        }

        public static MessageDigest getInstance(string algorithm, string provider) { return new MessageDigest(algorithm); }

        public void update(byte[] input) { this.hash.AppendData(input); }

        public byte[] digest() { return this.hash.GetHashAndReset(); }
    }
}
