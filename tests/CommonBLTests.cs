/*
 * Tests the shared business library. They cover how command-line switches are parsed into a
 * dictionary, how per-user settings are saved to the registry and read back over defaults, how
 * RunUpdater refuses to run, the updatable mark that UpdateService sets and Util reads, and the
 * key order kept by ExceptionCollection. Tests that write the registry delete their keys at the
 * end, so the next test starts from defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using alleNor.CommonBL;
using alleNor.CommonBL.Entities;
using alleNor.CommonBL.Exceptions;
using alleNor.Updater.Services;
using Microsoft.Win32;
using Xunit;

namespace alleNor.Tests
{
    public class CommonBLTests
    {
        [Fact]
        public void ParseParamsPairsValuesWithKeysAndMapsFlagsToNull()
        {
            // Keys lose their leading dash. "-c" takes the path and "-r" takes "3". "-s" is
            // followed by another switch, so it maps to null, and so does "-q" at the end. "stray"
            // follows a value rather than a switch, so it is dropped.
            var p = new[] { "-c", "/tmp/cat.lrcat", "-s", "-l", "-r", "3", "stray", "-q" }.ParseParams();

            Assert.Equal(new Dictionary<string, string>
            {
                { "c", "/tmp/cat.lrcat" }, { "s", null }, { "l", null }, { "r", "3" }, { "q", null }
            }, p);
            // A missing key gives null rather than throwing.
            Assert.Null(p.GetValueOrDefault("x"));
        }

        [Fact]
        public void SettingsAreSavedForTheUserAndReadBack()
        {
            var defaults = new Dictionary<string, SettingValue> { { "Language", new SettingValue("en") }, { "Size", new SettingValue(3) } };
            var settings = new ProgSettings(defaults);
            // Nothing is saved yet, so the read falls back to the default "en".
            settings.ReadSettings();
            Assert.Equal("en", settings.GetValueOrDefault<string>("Language"));

            settings.SetValue("Language", "de");
            settings.SaveSettings();

            // A fresh instance proves that "de" comes from storage and not from the first object.
            var again = new ProgSettings(defaults);
            again.ReadSettings();
            Assert.Equal("de", again.GetValueOrDefault<string>("Language"));
            // "Size" was never set, so its default 3 comes back. A key with no default reads as
            // null.
            Assert.Equal(3, again.GetValueOrDefault<int>("Size"));
            Assert.Null(again.GetValueOrDefault<string>("Unknown"));
            Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\alleNor\\alleNor.CommonBL");
        }

        [Fact]
        public void RunUpdaterRefusesWhenNoUpdaterIsRegisteredOrItsFileIsMissing()
        {
            // Passing false lets the delete pass quietly when the key is already gone.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\alleNor\\Updater", false);
            Assert.Throws<NotSupportedException>(() => Util.RunUpdater());

            // The empty value name holds the updater's path, written under LocalMachine, from
            // which the test deletes it.
            Util.WriteSettingsToRegistry(new Dictionary<string, object> { { "", Path.Combine(TestEnvironment.Root, "missing.exe") } }, "Updater", false);
            Assert.Equal(Path.Combine(TestEnvironment.Root, "missing.exe"), Util.ReadSettingsFromRegistry("Updater", false)[""]);
            // The updater is registered, but its file doesn't exist, so the call is still refused.
            Assert.Throws<NotSupportedException>(() => Util.RunUpdater("-q"));
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\alleNor\\Updater");
        }

        [Fact]
        public void ProgramMarkedByTheUpdaterIsSeenAsUpdatable()
        {
            UpdateService.Instance.MarkProgramAsUpdatable("alleNor.CommonBL", "1.0.0.0", "/opt/program", true);
            Assert.True(Util.IsProgramMarkedAsUpdatable());

            // Passing false, with no version or path, removes the mark again.
            UpdateService.Instance.MarkProgramAsUpdatable("alleNor.CommonBL", null, null, false);
            Assert.False(Util.IsProgramMarkedAsUpdatable());
        }

        [Fact]
        public void ExceptionCollectionKeepsTheOrderAndNamesTheKeys()
        {
            var errors = new ExceptionCollection();
            errors.Add("second", new Exception("2"));
            errors.Add("first", new Exception("1"));

            Assert.Equal(2, errors.Count);
            // Keys keep the order in which they were added, not alphabetical order.
            Assert.Equal(new[] { "second", "first" }, System.Linq.Enumerable.Select(errors.ExceptionsByKey, x => x.Key));
            Assert.Contains("first", errors.Message);
        }
    }
}
