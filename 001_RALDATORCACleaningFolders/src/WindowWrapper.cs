using System;
using System.Windows.Forms;

namespace RALDATOR.CA.CleaningFolders
{
    /// <summary>
    /// Wraps a raw window handle so it can serve as the owner of a MessageBox; the handle may be
    /// IntPtr.Zero when no installer window was found.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }
        private IntPtr _hwnd;
        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
