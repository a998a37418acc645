/*
 * Demonstrates the shared WinForms library in one window derived from MainForm. The constructor
 * sets the icon and reads settings with English as the default language. It then builds the
 * languages and update menus twice, once as a classic MainMenu and once as a MenuStrip, and stacks
 * buttons and controls top-down in a panel. Each button opens one library dialog through a
 * handler, and tbInput is shared by the panel and ShowInputBox.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using alleNor.Common.Forms;
using alleNor.Common.UserControls;
using alleNor.CommonBL.Constants;
using alleNor.CommonBL.Entities;

namespace alleNor.Common.Example
{
    /// <summary>
    /// Shows the dialogs, controls and menus of alleNor.Common.
    /// </summary>
    public class ExampleForm : MainForm
    {
        /// <summary>
        /// License and ChooseColor are shown by their UIResources texts, the others split.
        /// </summary>
        public enum Choice
        {
            License,
            ChooseColor,
            HTTPServer,
            SplitCamelCase,
            Hidden
        }

        /// <summary>
        /// Kept as a field rather than a local because ShowInputBox reads and rewrites it after the
        /// constructor has put it in the panel.
        /// </summary>
        private readonly TextBox tbInput = new TextBox { Text = "alleNor" };

        public ExampleForm()
        {
            InitializeIcon();
            // The only default given is the language, stored as "en", the code GetLanguageCode
            // returns for English.
            ReadSettings(new Dictionary<string, SettingValue>
            {
                { "Language", new SettingValue(Language.English.GetLanguageCode()) }
            });
            Text = Application.ProductName;
            ClientSize = new Size(420, 260);

            Menu = new MainMenu();
            Menu.MenuItems.Add(CreateLanguagesMenu(Language.English, Language.English, Language.German));
            // The update menu factories may return null, so each menu gets an update entry only
            // when one is built.
            var mnuUpdates = CreateUpdateMenuOrNull();
            if (mnuUpdates != null)
                Menu.MenuItems.Add(mnuUpdates);

            var strip = new MenuStrip();
            strip.Items.Add(CreateLanguagesToolStripMenu(Language.English, Language.English, Language.German));
            var tsUpdates = CreateUpdateToolStripMenuOrNull();
            if (tsUpdates != null)
                strip.Items.Add(tsUpdates);

            var cbChoice = new EnumComboBox();
            cbChoice.SetDataSource(typeof(Choice), UIResources.ResourceManager, "", Choice.Hidden);

            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            panel.Controls.AddRange(new Control[]
            {
                CreateButton("About", (s, e) => new AboutBox(SystemIcons.Information.ToBitmap(), "\r\n\r\nExample").ShowDialog(this)),
                tbInput,
                CreateButton("InputBox", ShowInputBox),
                CreateButton("ErrorDialog", ShowErrorDialog),
                new ColorDialogButton { SelectedColor = Color.SteelBlue, Width = 200 },
                new FontDialogButton { Width = 200 },
                cbChoice
            });
            // The panel is added before the strip because WinForms docks the last added control
            // first, so the strip takes the top and the filled panel gets only the space below it.
            Controls.Add(panel);
            Controls.Add(strip);
        }

        private static Button CreateButton(string text, EventHandler click)
        {
            var button = new Button { Text = text, Width = 200 };
            button.Click += click;
            return button;
        }

        private void ShowInputBox(object sender, EventArgs e)
        {
            var value = tbInput.Text;
            InputBox.Show("InputBox", "Enter a name (not empty):", ref value,
                x => string.IsNullOrWhiteSpace(x) ? "The name must not be empty." : null);
            tbInput.Text = value;
        }

        private static void ShowErrorDialog(object sender, EventArgs e)
        {
            var error = new InvalidOperationException("The file could not be read.",
                new System.IO.FileNotFoundException("example.txt was not found."));
            ErrorDialog.Show("The example failed.", error, new Dictionary<string, string> { { "File", "example.txt" } });
        }
    }
}
