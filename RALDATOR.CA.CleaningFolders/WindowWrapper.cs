using System;
using System.Windows.Forms;

namespace RALDATOR.CA.CleaningFolders
{
    /// <summary>
    /// Wraps the raw handle of a found installer window so it can serve as the owner of a
    /// MessageBox.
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
