using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Reflection;
using alleNor.CommonBL.Exceptions;
using alleNor.CommonBL;

namespace alleNor.Common.Forms
{
    /// <summary>
    /// Zeigt eine Fehlermeldung an, die der Benutzer versteht.
    /// Wenn möglich, werden jedoch auch Details über den technischen Fehler (Stack Trace) angeboten.
    /// Die Meldung kann unter anderem dem Programmadministrator übergeben werden.
    /// </summary>
    public class ErrorDialog : Dialog
    {
        private IContainer components;
        private PictureBox imgError;
        private Label lblMessage;
        private Label lblAdditional;
        private Label lblMessages2;
        private Panel pnlButtons;
        private Button btnOK;
        private Button btnTechnical;
        private TextBox tbTechnical;

        /// <summary>
        /// Only reachable through the static Show overloads, which build, lay out and show the
        /// dialog in one step.
        /// </summary>
        protected ErrorDialog()
        {
            InitializeComponent();
            Text = Application.ProductName;
            imgError.Image = SystemIcons.Error.ToBitmap();
            lblAdditional.Text = UIResources.AdditionalInformation + ":";
            btnTechnical.Text = UIResources.ShowTechnical;
            btnOK.Text = UIResources.Btn_OK;
        }

        /// <summary>
        /// Bindet eine Behandlung für nicht behandelte Ausnahmen ein.
        /// Diese und nur diese wird danach den Benutzer einen ErrorDialog öffnen.
        /// </summary>
        public static void BindUncatchedExceptions()
        {
            // ThreadException covers exceptions on the Windows Forms UI thread, and
            // UnhandledException covers all other threads. After the UnhandledException handler
            // returns, the process still terminates.
            Application.ThreadException += (s, e) => { Show(e.Exception); };
            // ExceptionObject need not be an Exception. In that case null is passed, and the
            // dialog shows only the generic message.
            AppDomain.CurrentDomain.UnhandledException += (s, e) => { Show(e.ExceptionObject as Exception); };
        }

        /// <summary>
        /// Zeigt einen ErrorDialog für eine Ausnahme an.
        /// </summary>
        /// <param name="e">Die Ausnahme, welche angezeigt werden soll.</param>
        /// <returns>Ein Wert, der angibt, welche Schaltfläche der Benutzer im Dialog angeklickt hat.</returns>
        public static DialogResult Show(Exception e)
        {
            return Show(UIResources.UncatchedExceptionOccured, e);
        }
        
        /// <summary>
        /// Zeigt einen ErrorDialog mit einem Text an. Der Fehler wird aber nicht protokolliert.
        /// </summary>
        /// <param name="text">Der anzuzeigende Text (ohne Stack Trace).</param>
        /// <returns>Ein Wert, der angibt, welche Schaltfläche der Benutzer im Dialog angeklickt hat.</returns>
        public static DialogResult Show(string text)
        {
            return Show(text, null);
        }
        
        /// <summary>
        /// Zeigt einen ErrorDialog mit einem Text an und protokolliert den Fehler, falls ein Protokoll angegeben wurde.
        /// </summary>
        /// <param name="text">Der anzuzeigende Text</param>
        /// <param name="e">Die Ausnahme, welche den Stack Trace im ExceptionDialog anzeigt.</param>
        /// <returns>Ein Wert, der angibt, welche Schaltfläche der Benutzer im Dialog angeklickt hat.</returns>
        public static DialogResult Show(string text, Exception e)
        {
            return Show(text, e, null);
        }
        
        /// <summary>
        /// Zeigt einen ErrorDialog mit einem Text an und protokolliert den Fehler, falls ein Protokoll angegeben wurde.
        /// </summary>
        /// <param name="text">Der anzuzeigende Text</param>
        /// <param name="e">Die Ausnahme, welche den Stack Trace im ExceptionDialog anzeigt.</param>
        /// <param name="parameters">Parameter, die an die Methode übergeben wurden.</param>
        /// <returns>Ein Wert, der angibt, welche Schaltfläche der Benutzer im Dialog angeklickt hat.</returns>
        public static DialogResult Show(string text, Exception e, IEnumerable parameters)
        {
            ErrorDialog f = new ErrorDialog();
            f.tbTechnical.Text = GetTechnicalDetails(text, e, parameters);
            
            // Never empty, because GetErrorMessages always yields text first. That makes index 0
            // below always valid.
            string[] errorMessages = GetErrorMessages(text, e).ToArray();
            
            f.lblMessage.Text = errorMessages[0];
            AdjustHeight(f.lblMessage);
            
            // Running y coordinate of the next free row. With one message line: 13 + 16 = 29. With
            // further messages: +13 puts lblAdditional at 42, and +13 +13 puts lblMessages2 at 68.
            int height = f.lblMessage.Top + f.lblMessage.Height;
            if (errorMessages.Length > 1)
            {
                f.lblMessages2.Text = string.Join("\n\n", errorMessages, 1, errorMessages.Length - 1);
                f.lblAdditional.Visible = true;
                f.lblMessages2.Visible = true;
                
                height += SPACE;
                f.lblAdditional.Top = height;
               
                height += f.lblAdditional.Height + SPACE;
                f.lblMessages2.Top = height;
                AdjustHeight(f.lblMessages2);
                height += f.lblMessages2.Height + SPACE;
            }
            
            // The buttons never start above the icon's bottom edge plus margin: 13 + 50 + 13 = 76.
            height = Math.Max(height, f.imgError.Top + f.imgError.Height) + SPACE;
            // Remembered so btnTechnical_Click can put the buttons back here when the details are
            // hidden.
            f.topPnlButtons = height;
            f.ClientSize = new Size(f.ClientSize.Width, height + f.pnlButtons.Height + SPACE);
            // Set after ClientSize, because pnlButtons is anchored to the bottom and the resize
            // would move it again.
            f.pnlButtons.Top = height;
            // The details box takes the buttons' place when shown. It stays hidden until the
            // toggle, which then pushes the buttons down by its height plus SPACE.
            f.tbTechnical.Top = height;
            f.tbTechnical.Height = 300;
            
            // btnOK carries DialogResult.Cancel, so a normal close returns Cancel.
            using (f)
                return f.ShowDialog();
        }

        /// <summary>
        /// Passt das Label in der Höhe so an, dass der Text vollständig hineinpasst, auch wenn er mehrere Zeilen umfasst.
        /// </summary>
        /// <param name="label">Das Label, welches in der Höhe angepasst werden soll.</param>
        private static void AdjustHeight(Label label)
        {
            // An empty text is replaced with a space so the label is still measured as one line.
            if (label.Text == "")
                label.Text = " ";

            // The +1 makes up for the truncating cast, e.g. 29.7 becomes 30, so the last line is
            // not clipped.
            using (Graphics gr = label.CreateGraphics())
                label.Height = (int)gr.MeasureString(label.Text, label.Font, label.Width).Height + 1;
        }
        
        private static IEnumerable<string> GetErrorMessages(string text, Exception e)
        {
            yield return text;
            if (e == null)
                yield break;
            // Skipped when equal to text, so the same sentence is not listed twice.
            if (e.Message != text)
                yield return e.Message;
            // Each inner exception adds its own message, from the outermost to the innermost.
            for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
                yield return inner.Message;
        }
        
        /// <summary>
        /// Erzeugt den Text für den verborgenen Teil "Technische Details"
        /// </summary>
        /// <param name="text">Die angezeigte Fehlermeldung.</param>
        /// <param name="e">Die Ausnahme, deren Daten zu den technischen Details zusammengestellt werden sollen.</param>
        /// <param name="parameters">Die Parameter der Methode, in der die Ausnahme aufgetreten ist.</param>
        /// <returns>Der Text der technischen Details.</returns>
        private static string GetTechnicalDetails(string text, Exception e, IEnumerable parameters)
        {
            StringBuilder sb = new StringBuilder();
            
            // 1. Programm-Information
            sb.AppendLine("Program: " + Application.ProductName);
            sb.AppendLine("Version: " + Application.ProductVersion);
            sb.AppendLine("Company: " + Application.CompanyName);
            sb.AppendLine("Culture: " + Application.CurrentCulture.DisplayName + ", " + Application.CurrentCulture.Name);
            sb.AppendLine("Language: " + Application.CurrentInputLanguage.Culture.DisplayName +
                          ", " + Application.CurrentInputLanguage.Culture.Name);
            sb.AppendLine("Keyboard layout: " + Application.CurrentInputLanguage.LayoutName);
            sb.AppendLine("Executable path: " + Application.ExecutablePath);
            sb.AppendLine("Startup path: " + Application.StartupPath);
            sb.AppendLine();
            
            // 2. Die Methoden-Parameter
            if (parameters != null)
            {
                // A dictionary prints as "Key: Value". Any other sequence is numbered starting at
                // 1.
                sb.AppendLine("Parameters:\r\n");
                var dictionary = parameters as IDictionary;
                if (dictionary != null)
                    foreach (DictionaryEntry de in dictionary)
                        sb.AppendLine(de.Key + ": " + de.Value);
                else
                {
                    var count = 0;
                    foreach (object o in parameters)
                        sb.AppendLine("Parameter " + ++count + ": " + o);
                }
            }
            sb.AppendLine(text + "\r\n");
            
            // 3. Exception-Details
            var ec = e as ExceptionCollection;
            // A null e writes nothing here, because the loop in PrintExceptionDetails ends at
            // once.
            if (ec == null)
                PrintExceptionDetails(sb, e);
            else
            {
                // Each keyed exception gets a separator line with its key, followed by its full
                // chain.
                foreach (var ex in ec.ExceptionsByKey)
                {
                    sb.AppendLine("----------------------- " + ex.Key + " -----------------------\r\n");
                    PrintExceptionDetails(sb, ex.Value);
                }
            }
            
            // 4. Alle geladene Assemblies
            sb.AppendLine("Loaded assemblies:\r\n");
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                sb.AppendLine(assembly.ToString());
            
            return sb.ToString();
        }
        
        /// <summary>
        /// Überträgt eine Exception, gerechnet bis zur InnerException in den StringBuilder.
        /// Bei speziellen Ausnahmen wird hinter dem Basisteil noch eine Menge an Bonusinformationen / Zusammenfassung angehängt.
        /// </summary>
        /// <param name="sb">Die StringBuilder-Zeichenkette in die während des Programmlaufs Informationen gespeichert werden.</param>
        /// <param name="e">Die Ausnahme, welche analysiert und deren Informationen dann gespeichert werden sollen.</param>
        private static void PrintExceptionDetails(StringBuilder sb, Exception e)
        {
            // Walks the InnerException chain, and every level gets its own block ending in a
            // separator.
            for (; e != null; e = e.InnerException)
            {
                sb.AppendLine(e.Message + "\r\n");
                sb.AppendLine(e.GetType().FullName + "\r\n");
                sb.AppendLine(e.StackTrace + "\r\n");
                sb.AppendLine("Source: " + e.Source);
                sb.AppendLine("Target site: " + e.TargetSite);
                
                var rex = e as ReflectionTypeLoadException;
                if (rex != null)
                {
                    sb.AppendLine("Loader Exceptions: [");
                    // Recursive, so each loader exception's own inner chain is printed between the
                    // brackets.
                    foreach (Exception ex2 in rex.LoaderExceptions)
                        PrintExceptionDetails(sb, ex2);
                    sb.AppendLine("] End Loader Exceptions");
                }
                
                // Unterstützung für spezielle Exceptions: Es können Zusatzinformationen in der Collection 
                // Exception.Data abgelegt werden, die dann hier stehen.
                if (e.Data.Count > 0)
                {
                    sb.AppendLine("\r\nData:");
                    foreach (DictionaryEntry de in e.Data)
                        sb.AppendLine(de.Key + " = " + de.Value);
                }
                
                sb.AppendLine("\r\n-----------------------\r\n");
            }
        }
        
        /// <summary>
        /// Shared margin and gap between rows, in pixels.
        /// </summary>
        protected const int SPACE = 13;
        protected int topPnlButtons;
        
        /// <summary>
        /// Blendet die technischen Informationen ein bzw. aus.
        /// </summary>
        private void btnTechnical_Click(object sender, EventArgs e)
        {
            // Showing changes the height by tbTechnical.Height + SPACE (300 + 13 = 313), and
            // hiding takes it away again.
            if (tbTechnical.Visible)
            {
                tbTechnical.Visible = false;
                Height -= tbTechnical.Height + SPACE;
                pnlButtons.Top = topPnlButtons;
                btnTechnical.Text = UIResources.ShowTechnical;
            }
            else
            {
                tbTechnical.Visible = true;
                Height += tbTechnical.Height + SPACE;
                pnlButtons.Top = topPnlButtons + tbTechnical.Height + SPACE;
                // tbTechnical is anchored to the bottom and shifted with the resize, so its top is
                // reset to the old button row.
                tbTechnical.Top = topPnlButtons;
                btnTechnical.Text = UIResources.HideTechnical;
            }
            // The client height is recomputed from the button position, so the final size follows
            // pnlButtons whatever the Height changes produced.
            ClientSize = new Size(ClientSize.Width, pnlButtons.Top + pnlButtons.Height + SPACE);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            imgError = new PictureBox();
            lblMessage = new Label();
            lblAdditional = new Label();
            lblMessages2 = new Label();
            pnlButtons = new Panel();
            btnTechnical = new Button();
            btnOK = new Button();
            tbTechnical = new TextBox();
            ((ISupportInitialize)imgError).BeginInit();
            pnlButtons.SuspendLayout();
            SuspendLayout();
            // 
            // imgError
            // 
            imgError.Location = new Point(SPACE, SPACE);
            imgError.Name = "imgError";
            imgError.Size = new Size(50, 50);
            imgError.TabIndex = 0;
            imgError.TabStop = false;
            // 
            // lblMessage
            // 
            lblMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblMessage.Location = new Point(70, SPACE);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(446, 16);
            lblMessage.TabIndex = 1;
            lblMessage.Text = "Message";
            // 
            // lblAdditional
            // 
            lblAdditional.AutoSize = true;
            lblAdditional.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblAdditional.Location = new Point(70, 29);
            lblAdditional.Name = "lblAdditional";
            lblAdditional.Size = new Size(133, SPACE);
            lblAdditional.TabIndex = 2;
            lblAdditional.Text = "Additional information:";
            lblAdditional.Visible = false;
            // 
            // lblMessages2
            // 
            lblMessages2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblMessages2.Location = new Point(70, 47);
            lblMessages2.Name = "lblMessages2";
            lblMessages2.Size = new Size(446, 16);
            lblMessages2.TabIndex = 3;
            lblMessages2.Text = "Message";
            lblMessages2.Visible = false;
            // 
            // pnlButtons
            // 
            pnlButtons.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pnlButtons.Controls.Add(btnTechnical);
            pnlButtons.Controls.Add(btnOK);
            pnlButtons.Location = new Point(SPACE, 202);
            pnlButtons.Name = "pnlButtons";
            pnlButtons.Size = new Size(503, 28);
            pnlButtons.TabIndex = 4;
            // 
            // btnTechnical
            // 
            btnTechnical.Location = new Point(0, 3);
            btnTechnical.Name = "btnTechnical";
            btnTechnical.Size = new Size(220, 23);
            btnTechnical.TabIndex = 1;
            btnTechnical.Text = "Technische &Informationen einblenden";
            btnTechnical.UseVisualStyleBackColor = true;
            btnTechnical.Click += btnTechnical_Click;
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            btnOK.DialogResult = DialogResult.Cancel;
            btnOK.Location = new Point(428, 3);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(75, 23);
            btnOK.TabIndex = 0;
            btnOK.Text = "&OK";
            btnOK.UseVisualStyleBackColor = true;
            // 
            // tbTechnical
            // 
            tbTechnical.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tbTechnical.Location = new Point(SPACE, 186);
            tbTechnical.Multiline = true;
            tbTechnical.Name = "tbTechnical";
            tbTechnical.ScrollBars = ScrollBars.Both;
            tbTechnical.Size = new Size(503, 10);
            tbTechnical.TabIndex = 5;
            tbTechnical.Visible = false;
            tbTechnical.WordWrap = false;
            // 
            // ErrorDialog
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnOK;
            ClientSize = new Size(528, 242);
            Controls.Add(tbTechnical);
            Controls.Add(pnlButtons);
            Controls.Add(lblMessages2);
            Controls.Add(lblAdditional);
            Controls.Add(lblMessage);
            Controls.Add(imgError);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ErrorDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            Text = "ErrorDialog";
            ((ISupportInitialize)imgError).EndInit();
            pnlButtons.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
