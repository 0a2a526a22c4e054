/*
 * Checks the narrower rules behind start-up and scanning: type-file parsing, flat-move naming,
 * which folders a scan skips, and how the system-folder test matches paths. Private members are
 * reached by reflection where no control shows the rule.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace DupliCasa.Tests
{
    /// <summary>
    /// The rules that the scan and the start rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void TypeFileReaderRules()
        {
            string typeFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "type-fichier01.txt");
            try
            {
                // Under the combined heading the three Office lines yield one extension and Media
                // gets none; the .mp3 under an unknown heading is dropped, and .tar.gz stays a
                // two-part extension.
                File.WriteAllText(typeFile,
                    "// Office et média\n.DOC\n.doc\nodt\n// Inconnu\n.mp3\n// Archives\n.tar.gz\n");
                using (var h = new Harness())
                {
                    Assert.Equal("1 selected", h.Get<Label>("lblSelOffice").Text);
                    Assert.Equal("0 selected", h.Get<Label>("lblSelMedia").Text);
                    Assert.Equal("1 selected", h.Get<Label>("lblSelArchive").Text);
                    h.Write("x.tar.gz", "same bytes", ageDays: 3);
                    h.Write("y.tar.gz", "same bytes");
                    // a.gz has the same content but ends in plain .gz, which is not selected, so
                    // it stays out of the log.
                    string plainGz = h.Write("a.gz", "same bytes");
                    h.Scan();
                    Assert.Contains("Groups found: 1", h.Log);
                    Assert.DoesNotContain(plainGz, h.Log);
                }
            }
            finally
            {
                File.Delete(typeFile);
            }
        }

        [Fact]
        public void FlatMoveRenamesOnAClash()
        {
            using (var h = new Harness())
            {
                h.Write("a.txt", "same text", ageDays: 3);
                h.Write(Path.Combine("x", "a.txt"), "same text");
                h.Write(Path.Combine("y", "a.txt"), "same text");
                h.Write(Path.Combine("z", "a.txt"), "same text");
                h.Get<CheckBox>("chkEnableMove").Checked = true;
                h.Get<CheckBox>("chkKeepTree").Checked = false;
                h.Scan();

                Assert.Contains("Files moved: 3", h.Log);
                // Three copies all named a.txt go into one flat folder: one keeps its name and the
                // others get _1 and _2 before the extension.
                foreach (var name in new[] { "a.txt", "a_1.txt", "a_2.txt" })
                    Assert.True(File.Exists(Path.Combine(h.DupFolder, name)), name);
            }
        }

        [Fact]
        public void FolderBesideTheDuplicatesFolderIsScanned()
        {
            using (var h = new Harness())
            {
                // Only the exact duplicates folder is skipped; a folder whose name merely begins
                // with that name is scanned, and its file pairs with b/new.txt.
                h.Write(Path.Combine("!DupliCasa_Duplicates_2025", "old.txt"), "same text", ageDays: 3);
                h.Write(Path.Combine("b", "new.txt"), "same text");
                h.Scan();
                Assert.Contains("Groups found: 1", h.Log);
            }
        }

        [Fact]
        public void SystemFolderCheckCoversSubfoldersButNotSiblings()
        {
            using (var h = new Harness())
            {
                var check = typeof(MainForm).GetMethod("IsSensitiveFolder", BindingFlags.Instance | BindingFlags.NonPublic);
                // Matching works on whole path segments: a subfolder of /usr/share matches, while
                // /usr/shared does not.
                Assert.True((bool)check.Invoke(h.Form, new object[] { "/usr/share/doc" }));
                Assert.False((bool)check.Invoke(h.Form, new object[] { "/usr/shared" }));
            }
        }
    }
}
