/*
 * Registers a global hot key for a form. The Alt, Control and Shift bits of the Keys value become
 * modifier flags, the remaining bits are the virtual key code, and the id is derived from the form
 * and the key. On success the id is returned. On failure the method returns 0 or, if asked, throws
 * a Win32Exception built from the last error.
 */
using System;
using System.ComponentModel;
using alleNor.CommonBL;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace alleNor.Common.Windows {
    public static class WinApi {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern Int32 RegisterHotKey(IntPtr handle, Int32 id, Int32 fsModifier, Int32 vk);

        public static Int32 RegisterHotKey(Form f, Keys key, bool throwExceptionOnFailure) {
            Int32 mod = 0;

            if ((key & Keys.Alt) == Keys.Alt)
                mod += (Int32)CommonBL.Windows.MODIFIERS.MOD_ALT;
            if ((key & Keys.Control) == Keys.Control)
                mod += (Int32)CommonBL.Windows.MODIFIERS.MOD_CTRL;
            if ((key & Keys.Shift) == Keys.Shift)
                mod += (Int32)CommonBL.Windows.MODIFIERS.MOD_SHIFT;

            // Example: Control plus F5 gives mod MOD_CTRL and value Keys.F5.
            Keys value = key & ~Keys.Alt & ~Keys.Control & ~Keys.Shift;

            // The same form and key always yield the same id, within the application range 0 to
            // 0xBFFF. Different form and key pairs may still produce equal ids.
            Int32 id = (f.GetHashCode() ^ key.GetHashCode()) & 0xBFFF;

            Int32 iRes = RegisterHotKey(f.Handle, id, mod, (Int32)value);
            if (throwExceptionOnFailure && iRes == 0)
            {
                String txt;
                throw new Win32Exception(CommonBL.Windows.WinApi.GetLastError(out txt), txt);
            }
            if (iRes == 0)
                return 0;

            return id;
        }
    }
}
