using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace alleNor.CommonBL.Windows
{
    /// <summary>
    /// Modifier flags as Win32's RegisterHotKey takes them.
    /// </summary>
    [Flags]
    public enum MODIFIERS
    {
        MOD_ALT = 1,
        MOD_CTRL = 2,
        MOD_SHIFT = 4
    }

    public static class WinApi
    {
        /// <summary>
        /// Returns the last Win32 error code and sets its message into <paramref name="text"/>.
        /// </summary>
        public static Int32 GetLastError(out string text)
        {
            var code = Marshal.GetLastWin32Error();
            text = new Win32Exception(code).Message;
            return code;
        }
    }
}
