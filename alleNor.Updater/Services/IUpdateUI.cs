using System.Windows.Forms;
using SevenZip;

namespace alleNor.Updater.Services
{
    /// <summary>
    /// What UpdateService and LZMA report to, and ask, while they work.
    /// </summary>
    public interface IUpdateUI : ICodeProgress
    {
        void SetStatusText(string text);

        void PerformStep();

        void SetProgressMaximum(long max);

        DialogResult Confirm(string text, string caption, MessageBoxButtons buttons,
            MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);
    }
}
