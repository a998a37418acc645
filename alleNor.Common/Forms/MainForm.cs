/*
 * Sets up a base main window that other forms derive from. ReadSettings loads ProgSettings from
 * the given defaults and applies the stored "Language" value to the thread cultures. The language
 * menus, in MenuItem and ToolStripMenuItem versions, tag each item with its culture code. A click
 * on one saves that code and offers a restart. The update menus appear only when the registry
 * holds a path to an existing updater file. ReadSettings must run before SetLanguageFromConfig or
 * any language click, because both use Settings, which stays null until then.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using alleNor.CommonBL.Constants;
using alleNor.CommonBL.Exceptions;
using alleNor.CommonBL.Entities;
using alleNor.CommonBL;

namespace alleNor.Common.Forms
{
    public class MainForm : System.Windows.Forms.Form
    {
        protected ProgSettings Settings;
        
        public void InitializeIcon()
        {
            try {
                // Any failure while extracting the icon is swallowed, so the form keeps its
                // default icon.
                Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            } catch {}
        }

        protected void ReadSettings(IDictionary<string, SettingValue> defaultSettings)
        {
            Settings = new ProgSettings(defaultSettings);
            Settings.ReadSettings();

            SetLanguageFromConfig();
        }

        protected void SetLanguageFromConfig() {
            // A missing or empty value leaves the current cultures unchanged.
            var language = Settings.GetValueOrDefault<string>("Language");
            
            if (string.IsNullOrEmpty(language))
                return;
            
            try {
                // An invalid or unsupported culture name throws here and is caught below, so a bad
                // stored value keeps the current culture. CurrentCulture drives formatting, and
                // CurrentUICulture drives resource lookup.
                var culture = new System.Globalization.CultureInfo(language);
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            } catch (ArgumentException) {
            } catch (NotSupportedException) {
            }
        }
        
        protected MenuItem CreateLanguagesMenu(Language fallbackLanguage, params Language[] availLanguages)
        {
            MenuItem mnuLanguages = new MenuItem(UIResources.MnuLanguages);
            // The match is an exact string comparison with each language's code. For example, a UI
            // tag of "de-DE" does not match an item whose code is "de", so that item stays
            // unchecked.
            var currentCulture = Thread.CurrentThread.CurrentUICulture.IetfLanguageTag;
            
            MenuItem mnuFallback = null;
            bool foundLanguage = false;
            
            foreach(var l in availLanguages) {
                var cultureName = l.GetLanguageCode();
                var mnuLang = new MenuItem(l.GetLanguageName(),
                    new EventHandler(mnuLanguage_Click)) {
                    Tag = cultureName,
                    Checked = currentCulture == cultureName
                };
                
                if (mnuLang.Checked)
                    foundLanguage = true;
                
                if (l == fallbackLanguage)
                    mnuFallback = mnuLang;
                
                mnuLanguages.MenuItems.Add(mnuLang);
            }
            
            // When no item matches the current culture, the fallback item is checked instead. This
            // requires fallbackLanguage to be one of availLanguages, because otherwise mnuFallback
            // is still null here.
            if (!foundLanguage)
                mnuFallback.Checked = true;
            
            return mnuLanguages;
        }
        
        /// <summary>
        /// Builds the same menu as CreateLanguagesMenu, with the same checking and fallback rules,
        /// for ToolStrip-based menus.
        /// </summary>
        protected ToolStripMenuItem CreateLanguagesToolStripMenu(Language fallbackLanguage, params Language[] availLanguages)
        {
            var mnuLanguages = new ToolStripMenuItem(UIResources.MnuLanguages);
            var currentCulture = Thread.CurrentThread.CurrentUICulture.IetfLanguageTag;
            
            ToolStripMenuItem mnuFallback = null;
            bool foundLanguage = false;
            
            foreach(var l in availLanguages) {
                var cultureName = l.GetLanguageCode();
                var mnuLang = new ToolStripMenuItem(l.GetLanguageName(),
                                                    null, new EventHandler(mnuLanguage_Click)) {
                    Tag = cultureName,
                    Checked = currentCulture == cultureName
                };
                
                if (mnuLang.Checked)
                    foundLanguage = true;
                
                if (l == fallbackLanguage)
                    mnuFallback = mnuLang;
                
                mnuLanguages.DropDownItems.Add(mnuLang);
            }
            
            if (!foundLanguage)
                mnuFallback.Checked = true;
            
            return mnuLanguages;
        }
        
        /// <summary>
        /// Both menu variants share this handler, so it accepts either item type and reads the
        /// culture code from the Tag.
        /// </summary>
        private void mnuLanguage_Click(object sender, EventArgs e) {
            var mnuLang = sender as MenuItem;
            var mnuLang2 = sender as ToolStripMenuItem;
            
            if (mnuLang == null && mnuLang2 == null)
                return;
                
            var langTag = mnuLang == null ? mnuLang2.Tag as string : mnuLang.Tag as string ;
            
            if (langTag == null)
                return;
                
            // The choice is saved at once. It only takes effect after a restart, when
            // SetLanguageFromConfig reads it again.
            Settings.SetValue("Language", langTag);
            Settings.SaveSettings();
            
            if(MessageBox.Show(UIResources.Q_RestartProgramNow, Application.ProductName,
                       MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Only "Yes" restarts the program. OnClosing is raised by hand so that closing
                // logic in derived forms can cancel the restart.
                CancelEventArgs ce = new CancelEventArgs();
                OnClosing(ce);
                if(!ce.Cancel)
                    Application.Restart();
            }
        }
        
        protected MenuItem CreateUpdateMenuOrNull() {
            // If there is no "Updater" entry, the default "" fails File.Exists, and the caller
            // gets null instead of a menu.
            var updaterPath = Util.ReadSettingsFromRegistry("Updater", false).GetValueOrDefault("") as string;
            if (!File.Exists(updaterPath))
                return null;
            
            var mnuUpdates = new MenuItem(UIResources.MnuUpdates);

            // The variable is declared before it is assigned so the click lambda can refer to its
            // own item. Each click flips Checked and passes the new state to
            // MarkProgramAsUpdatable.
            MenuItem mnuAutoUpdate = null;
            mnuAutoUpdate = new MenuItem(UIResources.MnuUpdateAutoUpdate,
                                                  (s, e) => Util.MarkProgramAsUpdatable(
                                                      mnuAutoUpdate.Checked = !mnuAutoUpdate.Checked)) {
                Checked = Util.IsProgramMarkedAsUpdatable()
            };
            mnuUpdates.MenuItems.Add(mnuAutoUpdate);
            mnuUpdates.MenuItems.Add(new MenuItem(UIResources.MnuCheckForUpdatesNow, CheckForUpdates));
            
            return mnuUpdates;
        }
        
        protected ToolStripMenuItem CreateUpdateToolStripMenuOrNull() {
            var updaterPath = Util.ReadSettingsFromRegistry("Updater", false).GetValueOrDefault("") as string;
            if (!File.Exists(updaterPath))
                return null;
            
            var mnuUpdates = new ToolStripMenuItem(UIResources.MnuUpdates);
            
            ToolStripMenuItem mnuAutoUpdate = null;
            mnuAutoUpdate = new ToolStripMenuItem(UIResources.MnuUpdateAutoUpdate,
                                                  null, (s, e) => Util.MarkProgramAsUpdatable(
                                                      mnuAutoUpdate.Checked = !mnuAutoUpdate.Checked)) {
                Checked = Util.IsProgramMarkedAsUpdatable()
            };
            mnuUpdates.DropDownItems.Add(mnuAutoUpdate);
            mnuUpdates.DropDownItems.Add(new ToolStripMenuItem(UIResources.MnuCheckForUpdatesNow,
                                         null, CheckForUpdates) {
                                             Image = UIResources.Updater
            });
            
            return mnuUpdates;
        }
        
        private void CheckForUpdates(object sender, EventArgs e) {
            string programName;
            string dir;
            Version ver;
            Util.GetProgramUpdateInformation(out programName, out dir, out ver);
            // The program name and directory are quoted so paths with spaces reach the updater as
            // single arguments. The version follows -v unquoted.
            Util.RunUpdater(string.Format("-p \"{0}\" -d \"{1}\" -v {2}", programName, dir, ver));
        }
    }
}
