/*
 * Provides the base64-encoded App Store receipt. As written it returns null.
 */
namespace Plugins
{
    public static class IOSNSBundle
    {
        public static string GetBase64EncodedAppStoreReceipt()
        {
            return null;
        }
    }
}
