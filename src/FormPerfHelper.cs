/*
 * Reduces flicker in two ways. One turns on double buffering for a whole control tree. The other
 * brackets bulk updates with SuspendDrawing and ResumeDrawing, which should be called as a pair on
 * the same control so that redraw is switched back on.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZalsaDex
{
    /// <summary>
    /// 화면 깜빡임 방지 (더블 버퍼링, WM_SETREDRAW)
    /// </summary>
    public static class FormPerfHelper
    {
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, bool wParam, Int32 lParam);

        private const Int32 WM_SETREDRAW = 11;

        public static void EnableDoubleBufferingRecursive(Control control)
        {
            // DoubleBuffered is a protected property of Control, so it is set through reflection.
            // The recursion reaches every nested child.
            typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(control, true, null);
            foreach (Control child in control.Controls)
            {
                EnableDoubleBufferingRecursive(child);
            }
        }

        public static void SuspendDrawing(Control control)
        {
            SendMessage(control.Handle, WM_SETREDRAW, false, 0);
        }

        public static void ResumeDrawing(Control control)
        {
            SendMessage(control.Handle, WM_SETREDRAW, true, 0);
            control.Refresh();
        }
    }
}
