/*
 * Reports SevenZip coder progress by moving the output size onto the UI thread as the per-file
 * progress bar value.
 */
using SevenZip;

namespace alleNor.Updater
{
    partial class MainForm : ICodeProgress
    {
        #region ICodeProgress Members

        public void SetProgress(long inSize, long outSize)
        {
            Invoke((System.Windows.Forms.MethodInvoker)(() =>
            {
                progressBar.Value = (int)outSize;
            }));
        }

        #endregion
    }
}
