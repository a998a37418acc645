using System;
using System.Drawing;
using System.Windows.Forms;

namespace alleNor.Common.Forms
{
    /// <summary>
    /// Returns an error message to show, or null when the value is valid.
    /// </summary>
    public delegate string InputBoxValidation(string value);
    
    /// <summary>
    /// Stellt einen Dialog dar, welcher den Benutzer nach einem Text fragt.
    /// </summary>
    public class InputBox
    {
        /// <summary>
        /// Zeigt eine InputBox an, welche den Benutzer nach einem Text fragt.
        /// </summary>
        /// <param name="title">Der Titel der Inputbox.</param>
        /// <param name="promptText">Der anzuzeigende Text.</param>
        /// <param name="value">Der vorbelegte Text; nach Bestätigung mit OK der eingegebene Text.</param>
        /// <returns>Ein Wert, der angibt, welche Schaltfläche der Benutzer im Dialog angeklickt hat.</returns>
        public static DialogResult Show(string title, string promptText, ref string value)
        {
            return Show(title, promptText, ref value, null);
        }
        
        /// <summary>
        /// Zeigt eine InputBox an, welche den Benutzer nach einem Text fragt.
        /// </summary>
        /// <param name="title">Der Titel der Inputbox.</param>
        /// <param name="promptText">Der anzuzeigende Text.</param>
        /// <param name="value">Der vorbelegte Text; nach Bestätigung mit OK der eingegebene Text.</param>
        /// <param name="validation">Prüft den eingegebenen Text und liefert eine Fehlermeldung oder null, wenn der Text gültig ist.
        /// Wenn dieser Parameter keinen Wert besitzt wird dann auch praktisch keine Überprüfung des Textes vorgenommen.</param>
        /// <returns>Ein Wert, der angibt, welche Schaltfläche der Benutzer im Dialog angeklickt hat.</returns>
        public static DialogResult Show(string title, string promptText, ref string value, InputBoxValidation validation)
        {
            const int BUTTON_WIDTH = 75;
            const int BUTTON_HEIGHT = 23;
            const int BORDER = 12;
            const int DIALOG_WIDTH = 300;
            
            Form form = new Form();
            Label label = new Label();
            TextBox textBox = new TextBox();
            Button buttonOK = new Button();
            Button buttonCancel = new Button();
            
            form.Text = title;
            label.Text = promptText;
            textBox.Text = value;
            buttonOK.Text = UIResources.Btn_OK;
            buttonCancel.Text = UIResources.Btn_Cancel;
            
            buttonOK.DialogResult = DialogResult.OK;
            buttonCancel.DialogResult = DialogResult.Cancel;
            
            // Laid out for a 396-pixel-wide client area: textbox 12 + 372 = 384, Cancel 309 + 75 =
            // 384, leaving a 12-pixel right margin.
            label.SetBounds(9, 20, 372, 13);
            textBox.SetBounds(BORDER, 36, 372, 20);
            buttonOK.SetBounds(228, 72, BUTTON_WIDTH, BUTTON_HEIGHT);
            buttonCancel.SetBounds(309, 72, BUTTON_WIDTH, BUTTON_HEIGHT);
            
            label.AutoSize = true;
            // Adding Right to the default Top|Left anchor makes the textbox stretch with the
            // dialog's width.
            textBox.Anchor |= AnchorStyles.Right;
            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            
            // Set before adding the controls so the anchored ones keep their offsets from the
            // right edge when the width changes below.
            form.ClientSize = new Size(396, 107);
            form.Controls.AddRange(new Control[] { label, textBox, buttonOK, buttonCancel });
            // Read after AddRange, when the auto-sized label has its real width. The width is at
            // least 300, or the label's right edge plus 10. At 300 the textbox shrinks to 276.
            form.ClientSize = new Size(Math.Max(DIALOG_WIDTH, label.Right + 10), form.ClientSize.Height);
            
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            
            form.AcceptButton = buttonOK;
            form.CancelButton = buttonCancel;
            
            if (validation != null) {
                // Validation runs only for OK. Cancel, Escape and the close box skip it.
                form.FormClosing += (sender, e) => {
                    if (form.DialogResult == DialogResult.OK)
                    {
                        string msg = validation(textBox.Text);
                        // Assigning e.Cancel keeps the dialog open while the validator returns a
                        // message. Focus goes back to the textbox so it can be corrected.
                        if (e.Cancel = msg != null) {
                            MessageBox.Show(form, msg, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            textBox.Focus();
                        }
                    }
                };
            }
            
            DialogResult dialogResult = form.ShowDialog();
            
            // The caller's value changes only on OK, and otherwise keeps its prefilled text.
            if (dialogResult == DialogResult.OK)
                value = textBox.Text;
            form.Dispose();
                
            return dialogResult;
        }
    }
    
}
