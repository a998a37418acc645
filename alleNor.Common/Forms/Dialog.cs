/*
 * Base form for dialogs: it gives a fixed border with no icon, taskbar entry, minimize or maximize
 * box, and opens centred on its parent.
 */
using System.Windows.Forms;

namespace alleNor.Common.Forms {
    public partial class Dialog : Form {
        public Dialog() {
            ShowIcon = false;
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
        }
    }
}
