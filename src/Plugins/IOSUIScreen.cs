/*
 * Reports screen width and height from Unity's Screen in pixels. The editor branch and the device
 * branch return the same Screen values.
 */
using UnityEngine;

namespace Plugins
{
    public static class IOSUIScreen
    {
        public static int GetWidth()
        {
            if (Application.isEditor)
            {
                return Screen.width;
            }

            return Screen.width;
        }

        public static int GetHeight()
        {
            if (Application.isEditor)
            {
                return Screen.height;
            }

            return Screen.height;
        }
    }
}
