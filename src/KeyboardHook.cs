/*
 * Installs a system-wide low-level keyboard hook when constructed. Each Print Screen key-down
 * becomes a PrintScreen event that carries whether Shift is held. Ok reports whether installation
 * worked. Empty gives an instance without a hook, whose Ok is false and whose Dispose does
 * nothing. Windows calls a low-level hook on the thread that installed it, so that thread must
 * keep pumping messages for the callback to run.
 */
using System;
using System.Runtime.InteropServices;

namespace GarroNia
{
    // PrtScn için düşük düzeyli klavye kancası (WH_KEYBOARD_LL). Tuş yutulur, Windows'un kendi
    // ekran görüntüsü açılmaz.
    internal class KeyboardHook : IDisposable
    {
        private const int WH_KEYBOARD_LL = 13, WM_KEYDOWN = 0x100, WM_SYSKEYDOWN = 0x104;
        private const int VK_SNAPSHOT = 0x2C, VK_SHIFT = 0x10;

        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "SetWindowsHookExW", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc fn, IntPtr hMod, uint threadId);
        [DllImport("user32.dll")] private static extern bool UnhookWindowsHookEx(IntPtr hhk);
        [DllImport("user32.dll")] private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")] private static extern short GetAsyncKeyState(int vKey);

        // The delegate is kept in a field so that the collector never frees what Windows calls.
        private readonly HookProc proc;
        private IntPtr handle;

        public event Action<bool> PrintScreen;
        public bool Ok { get { return handle != IntPtr.Zero; } }

        public KeyboardHook()
        {
            proc = Callback;
            handle = SetWindowsHookEx(WH_KEYBOARD_LL, proc, IntPtr.Zero, 0);
        }

        private KeyboardHook(bool none) { }

        public static KeyboardHook Empty() { return new KeyboardHook(true); }

        private IntPtr Callback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            int msg = wParam.ToInt32();
            // vkCode is the first DWORD of KBDLLHOOKSTRUCT.
            if (nCode >= 0 && (msg == WM_KEYDOWN || msg == WM_SYSKEYDOWN) && Marshal.ReadInt32(lParam) == VK_SNAPSHOT)
            {
                Action<bool> h = PrintScreen;
                // The high bit of GetAsyncKeyState means the key is down right now. Shift+PrtScn
                // therefore raises the event with true, and PrtScn alone raises it with false.
                if (h != null) h((GetAsyncKeyState(VK_SHIFT) & 0x8000) != 0);
                // A nonzero return without calling the next hook stops this key-down from reaching
                // other hooks and applications. Key-ups are not matched and pass through.
                return new IntPtr(1);
            }
            // Other keys, key-ups and negative nCode values are handed on unchanged.
            return CallNextHookEx(handle, nCode, wParam, lParam);
        }

        public void Dispose()
        {
            // Dispose may be called repeatedly, and also on an Empty instance.
            if (handle == IntPtr.Zero) return;
            UnhookWindowsHookEx(handle);
            handle = IntPtr.Zero;
        }
    }
}
