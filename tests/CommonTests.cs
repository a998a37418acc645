/*
 * Tests the shared Windows Forms library: InputBox validation, the error dialog and its details,
 * the about box, and the language and update menus of MainForm. They also cover FontDialogButton
 * captions and EnumComboBox display names. Every window is created on the one window thread
 * through TestEnvironment.OnUi. WithDialogs answers modal dialogs in the order they open. Tests
 * that change the UI culture set it back to invariant afterwards, and registry keys that are
 * written get deleted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using alleNor.Common;
using alleNor.Common.Forms;
using alleNor.Common.UserControls;
using alleNor.CommonBL.Constants;
using alleNor.CommonBL.Entities;
using Microsoft.Win32;
using Xunit;

namespace alleNor.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Feeds EnumComboBox. The last test expects "Licence", "HTTP Server" and "Item 2" from the
        /// resources, and leaves Hidden out because it is passed as the excluded value.
        /// </summary>
        public enum Sample
        {
            License,
            HTTPServer,
            Item2,
            Hidden
        }

        /// <summary>
        /// A main window as the programs derive it.
        /// </summary>
        private class ProgramForm : MainForm
        {
            /// <summary>
            /// Exposes the protected ReadSettings with a Language default of "en". It returns the
            /// form so calls can be chained.
            /// </summary>
            public ProgramForm Read()
            {
                ReadSettings(new Dictionary<string, SettingValue> { { "Language", new SettingValue("en") } });
                return this;
            }

            /// <summary>
            /// Both menus list English and German. The "fr" check below shows English checked when
            /// the UI culture matches neither language.
            /// </summary>
            public MenuItem Languages() { return CreateLanguagesMenu(Language.English, Language.English, Language.German); }
            public ToolStripMenuItem ToolStripLanguages() { return CreateLanguagesToolStripMenu(Language.English, Language.English, Language.German); }
            /// <summary>
            /// Gives null when no updater is registered, as the updates test checks first.
            /// </summary>
            public MenuItem Updates() { return CreateUpdateMenuOrNull(); }
            public ToolStripMenuItem ToolStripUpdates() { return CreateUpdateToolStripMenuOrNull(); }
        }

        /// <summary>
        /// Searches nested controls depth first by Name.
        /// </summary>
        private static string Text(Form dialog, string name)
        {
            return TestEnvironment.Find(dialog, c => c.Name == name).Text;
        }

        /// <summary>
        /// The button text must include the "&amp;" mnemonic marker, as in "&amp;OK".
        /// </summary>
        private static void Click(Form dialog, string text)
        {
            ((Button)TestEnvironment.Find(dialog, c => c is Button && c.Text == text)).PerformClick();
        }

        [Fact]
        public void InputBoxStaysOpenOnAValidationMessageAndCancelLeavesTheValue()
        {
            string value = "old", caption = null;
            // Returning null accepts the input; returning a string rejects it and shows that
            // string.
            InputBoxValidation notEmpty = v => v == "" ? "Empty" : null;
            Action<Form, string> enter = (box, text) => { TestEnvironment.Find(box, c => c is TextBox).Text = text; Click(box, "&OK"); };

            // The empty entry fails validation and opens a message box captioned "Name", which the
            // second step closes. The input box is then the top modal form again. It differs from
            // the last form handled, so the third step receives it and enters "new".
            var result = TestEnvironment.WithDialogs(() => InputBox.Show("Name", "Your name:", ref value, notEmpty),
                box => enter(box, ""),
                message => { caption = message.Text; message.DialogResult = DialogResult.OK; },
                box => enter(box, "new"));
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("Name", caption);
            Assert.Equal("new", value);

            // Cancel leaves the ref value at "new" even though the box held "other".
            result = TestEnvironment.WithDialogs(() => InputBox.Show("Name", "Your name:", ref value, notEmpty),
                box => { TestEnvironment.Find(box, c => c is TextBox).Text = "other"; Click(box, "&Cancel"); });
            Assert.Equal(DialogResult.Cancel, result);
            Assert.Equal("new", value);
        }

        [Fact]
        public void ErrorDialogShowsTheMessagesAndTogglesTheDetails()
        {
            var error = new InvalidOperationException("Outer", new ArgumentException("Inner"));
            string messages = null, details = null;
            bool shownAtFirst = true, shown = false;

            // Extra key-value pairs appear in the details as "File: a.txt".
            TestEnvironment.WithDialogs(() => ErrorDialog.Show("Text", error, new Dictionary<string, string> { { "File", "a.txt" } }), dialog =>
            {
                messages = Text(dialog, "lblMessage") + "|" + Text(dialog, "lblMessages2");
                var tbTechnical = TestEnvironment.Find(dialog, c => c.Name == "tbTechnical");
                shownAtFirst = tbTechnical.Visible;
                Click(dialog, "Show technical &information");
                shown = tbTechnical.Visible;
                details = tbTechnical.Text;
                Click(dialog, "Hide technical &information");
                dialog.Close();
            });

            // lblMessage shows the given text. lblMessages2 joins the messages of the exception
            // chain, outer first, with a blank line between them.
            Assert.Equal("Text|Outer\n\nInner", messages);
            // The details start hidden. The same button switches its caption between "Show" and
            // "Hide".
            Assert.False(shownAtFirst);
            Assert.True(shown);
            Assert.Contains("File: a.txt", details);
            Assert.Contains("System.ArgumentException", details);
        }

        [Fact]
        public void UnhandledExceptionsGoToTheErrorDialog()
        {
            string messages = null;
            // Routes thread exceptions to the error dialog. OnThreadException raises one on the
            // window thread, and the lambda returns 0 only because WithDialogs needs a result.
            ErrorDialog.BindUncatchedExceptions();

            TestEnvironment.WithDialogs(() => { Application.OnThreadException(new Exception("Lost")); return 0; }, dialog =>
            {
                messages = Text(dialog, "lblMessage") + "|" + Text(dialog, "lblMessages2");
                dialog.Close();
            });

            Assert.Equal("An unhandled error occurred.|Lost", messages);
        }

        [Fact]
        public void AboutBoxShowsProgramVersionCompanyAndLicence()
        {
            var texts = TestEnvironment.OnUi(() =>
            {
                // The second argument ends up at the end of the licence text, as the last
                // assertion shows.
                using (var about = new AboutBox(null, " Extra."))
                    return new[] { "lblProgram", "lblVersion", "lblCompany", "tbLicense" }.Select(n => TestEnvironment.Find(about, c => c.Name == n).Text).ToArray();
            });

            Assert.NotEmpty(texts[0]);
            Assert.Equal(new[] { "1.0.0", "alleNor" }, texts.Skip(1).Take(2));
            Assert.StartsWith("This program is postcardware", texts[3]);
            Assert.EndsWith(" Extra.", texts[3]);
        }

        [Fact]
        public void LanguagesMenuChecksTheCurrentOrTheFallbackLanguage()
        {
            // The culture is set on the window thread because CurrentUICulture is per thread and
            // the menus are built there.
            Func<string, string[]> check = culture => TestEnvironment.OnUi(() =>
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
                var form = new ProgramForm();
                var items = form.Languages().MenuItems.Cast<MenuItem>().Select(m => m.Text + (m.Checked ? "*" : ""));
                var toolStrip = form.ToolStripLanguages().DropDownItems.Cast<ToolStripMenuItem>().Select(m => m.Text + (m.Checked ? "*" : ""));
                return items.Concat(toolStrip).ToArray();
            });

            Assert.Equal(new[] { "English", "Deutsch*", "English", "Deutsch*" }, check("de"));
            Assert.Equal(new[] { "English*", "Deutsch", "English*", "Deutsch" }, check("fr"));
            // Later tests share this thread, so its culture is put back.
            TestEnvironment.OnUi(() => Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture);
        }

        [Fact]
        public void ChosenLanguageIsSavedAndAppliedByReadSettings()
        {
            string question = null;
            TestEnvironment.WithDialogs(() =>
            {
                // Item 1 is "Deutsch". Choosing it saves the language and asks a question, which
                // is answered No here.
                new ProgramForm().Read().Languages().MenuItems[1].PerformClick();
                return 0;
            }, restart => { question = restart.Text; restart.DialogResult = DialogResult.No; });

            var culture = TestEnvironment.OnUi(() =>
            {
                // A new form reading the settings applies the saved "de" to the thread's UI
                // culture.
                new ProgramForm().Read();
                return Thread.CurrentThread.CurrentUICulture.Name;
            });
            TestEnvironment.OnUi(() => Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture);
            // The language choice was written under CurrentUser, so it is removed here.
            Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\alleNor\\alleNor.CommonBL");

            Assert.NotNull(question);
            Assert.Equal("de", culture);
        }

        [Fact]
        public void UpdatesMenuAppearsWithTheUpdaterAndRunsItsSwitches()
        {
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\alleNor\\Updater", false);
            Assert.Null(TestEnvironment.OnUi(() => new ProgramForm().Updates()));

            var dir = TestEnvironment.NewFolder();
            var updater = Path.Combine(dir, "updater.sh");
            // The script appends its arguments as one line to "args" each time it runs, so each
            // menu click adds one line.
            File.WriteAllText(updater, "#!/bin/sh\necho \"$@\" >> '" + dir + "/args'\n");
            // Without the execute bit the script could not be started as the updater.
            System.Diagnostics.Process.Start("chmod", "+x " + updater).WaitForExit();
            TestEnvironment.RegisterUpdater(updater);

            var menu = TestEnvironment.OnUi(() => new ProgramForm().Updates());
            var toolStrip = TestEnvironment.OnUi(() => new ProgramForm().ToolStripUpdates());
            // The program is not marked yet. Clicking item 0 runs the updater with "-update 1",
            // and afterwards the item is checked.
            Assert.False(menu.MenuItems[0].Checked);
            Assert.NotNull(((ToolStripMenuItem)toolStrip.DropDownItems[1]).Image);
            TestEnvironment.OnUi(() => { menu.MenuItems[0].PerformClick(); menu.MenuItems[1].PerformClick(); return 0; });

            // The program folder passed with -d is the directory of the CommonBL assembly.
            var folder = Path.GetDirectoryName(typeof(alleNor.CommonBL.Util).Assembly.Location);
            // The updater runs as separate processes, so the test waits up to 10 seconds for both
            // lines.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(dir, "args")) && File.ReadAllLines(Path.Combine(dir, "args")).Length == 2, 10000));
            // The two processes may write in either order, so sorting by length puts the longer
            // "-update" line first.
            Assert.Equal(new[] { "-update 1 -p alleNor.CommonBL -d " + folder + " -v 1.0.0.0", "-p alleNor.CommonBL -d " + folder + " -v 1.0.0.0" },
                File.ReadAllLines(Path.Combine(dir, "args")).OrderByDescending(l => l.Length));
            Assert.True(menu.MenuItems[0].Checked);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\alleNor\\Updater");
        }

        [Fact]
        public void ControlsShowFontCaptionAndEnumDisplayNames()
        {
            var texts = TestEnvironment.OnUi(() =>
            {
                // A 10.5-point font is captioned with "10 pt". Clearing the font switches to the
                // "(no font selected)" text.
                var font = new FontDialogButton { SelectedFont = new Font(FontFamily.GenericSansSerif, 10.5f) };
                var caption = font.Text;
                font.SelectedFont = null;
                var combo = new EnumComboBox();
                combo.SetDataSource(typeof(Sample), UIResources.ResourceManager, "", Sample.Hidden);
                return new[] { caption, font.Text }.Concat(combo.DataSource.Select(x => x.DisplayValue)).ToArray();
            });

            Assert.Equal(new[] { FontFamily.GenericSansSerif.Name + ", 10 pt", "(no font selected)", "Licence", "HTTP Server", "Item 2" }, texts);
        }
    }
}
