// Stand-in for WindowsMediaPlayerRemote of the Windows Media Player remote library
// (WMPRemote.dll), the control that hosts the Windows Media Player. This one has no player to
// host (no Interop.WMPLib.dll is shipped): it shows the error text of a failed remote.
using System.Windows.Forms;
using WMPRemote.Delegates;

namespace WMPRemote
{
    public class WindowsMediaPlayerRemote : UserControl
    {
        private readonly Label _message = new Label();

#pragma warning disable 67 // the real control logs its work with the player
        public event LogNotifier ServiceLog;
        public event ErrorNotifier ErrorLog;
#pragma warning restore 67

        public WindowsMediaPlayerRemote()
        {
            _message.Dock = DockStyle.Fill;
            Controls.Add(_message);
        }

        /// <summary>
        /// The text shown when the player can't be reached; here it always is shown.
        /// </summary>
        public string Error_WMP_Remote
        {
            get { return _message.Text; }
            set { _message.Text = value; }
        }

        /// <summary>
        /// Set to end the work in progress; the stand-in has none.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
