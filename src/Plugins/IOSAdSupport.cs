/*
 * Exposes an advertising identifier through IDFA. The property calls GetIDFA lazily and caches the
 * result, but only a non-null result is kept, so a null result is fetched again on the next read.
 */
namespace Plugins
{
    public static class IOSAdSupport
    {
        private static string GetIDFA()
        {
            return null;
        }

        private static string idfa = null;
        public static string IDFA {
            get {
                return idfa ?? (idfa = GetIDFA());
            }
        }
    }
}
