/*
 * Converts strings to and from zero-terminated UTF-8 buffers in unmanaged memory for native calls.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Plugins.Utils
{
	public static class StringUtils {
		public static IntPtr AllocNativeUtf8FromString(string managedString)
		{
			var utf8BytesCount = Encoding.UTF8.GetByteCount (managedString);
			// One extra byte holds the terminating zero; for example, "é" needs 2 UTF-8 bytes, so
			// 3 are allocated.
			var bytes = new byte[utf8BytesCount+1];
			var result = Encoding.UTF8.GetBytes (managedString, 0, managedString.Length, bytes, 0);
			if (result != utf8BytesCount) {
				Debug.LogError(string.Format("AllocNativeUtf8FromString, UTF8.GetBytes returned {0}, but expected {1}", result, utf8BytesCount));
			}
			bytes [bytes.Length - 1] = 0;
			// The buffer comes from AllocHGlobal, so the caller owns it and must release it with
			// FreeHGlobal.
			var nativeUtf8 = Marshal.AllocHGlobal(bytes.Length);
			Marshal.Copy(bytes, 0, nativeUtf8, bytes.Length);
			return nativeUtf8;
		}

		public static string GetStringFromNativeUtf8(IntPtr nativeUtf8)
		{
			if (nativeUtf8 == IntPtr.Zero) {
				return null;
			}

			int len = 0;
			while (Marshal.ReadByte(nativeUtf8, len) != 0) ++len;
			if (len == 0) {
				return String.Empty;
			}
			byte [] buffer = new byte[len];
			Marshal.Copy(nativeUtf8, buffer, 0, buffer.Length);
			return Encoding.UTF8.GetString(buffer);
		}
	}
}
