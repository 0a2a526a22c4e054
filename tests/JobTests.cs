/*
 * Drives a shown MainForm through the Harness, one test per job of the window. Each test reads the
 * form's private controls by field name through reflection and sets or clicks them. Harness.Scan
 * then pumps messages until the Scan button is enabled again, and the test checks the log text,
 * labels, progress bar and files under the scan folder. Tests that need a type file write it
 * beside the test binary before the form is created, and delete it in a finally block so later
 * tests see the built-in lists.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace DupliCasa.Tests
{
    /// <summary>
    /// One test for each job of the main window.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartOpensDarkWindowWithWelcomeAndDefaultTypes()
        {
            using (var h = new Harness())
            {
                Assert.Equal("DupliCasa 1.3.7", h.Form.Text);
                Assert.Equal(ColorTranslator.FromHtml("#171A24"), h.Form.BackColor);
                Assert.StartsWith("Welcome to DupliCasa 1.3.7", h.Log);
                // With no type file, the three enabled categories start with all their built-in
                // extensions counted, while the other four show the same text an unchecked
                // category shows.
                Assert.Equal("54 selected", h.Get<Label>("lblSelOffice").Text);
                Assert.Equal("49 selected", h.Get<Label>("lblSelMedia").Text);
                Assert.Equal("42 selected", h.Get<Label>("lblSelArchive").Text);
                foreach (var name in new[] { "lblSelAdobe", "lblSelDev", "lblSelData", "lblSelSystem" })
                    Assert.Equal("(disabled)", h.Get<Label>(name).Text);
            }
        }

        [Fact]
        public void BrowsePutsTheChosenFolderInTheBox()
        {
            using (var h = new Harness())
            {
                string chosen = Directory.CreateDirectory(Path.Combine(h.Root, "photos")).FullName;
                h.Get<FolderBrowserDialog>("folderBrowserDialog").SelectedPath = chosen;
                // Browse opens the folder dialog modally, and Answer clicks its OK from a timer
                // tick; the SelectedPath set beforehand is what ends up in the folder box.
                h.Answer("OK", () => h.Get<Button>("btnBrowse").PerformClick());
                Assert.Equal(chosen, h.Get<TextBox>("txtFolder").Text);
            }
        }

        [Fact]
        public void LanguageSwitchesEveryTextAndBack()
        {
            using (var h = new Harness())
            {
                var language = h.Get<ComboBox>("cmbLanguage");
                // The All button lives inside the dropdown control, so it is read from the
                // dropdown's own private field rather than from the form.
                var allButton = Harness.Field<Button>(h.Get<ExtensionsDropDown>("ddOffice"), "_btnAll");
                // Switching the combo retranslates at once, with no message pumping before the
                // asserts: welcome text, buttons, group box, checkboxes, count labels, status and
                // the dropdown's own buttons.
                language.SelectedIndex = 1;
                Assert.StartsWith("Bienvenue sur DupliCasa", h.Log);
                Assert.Equal("Scanner", h.Get<Button>("btnScan").Text);
                Assert.Equal("Parcourir...", h.Get<Button>("btnBrowse").Text);
                Assert.Equal("Types de fichiers à analyser", h.Get<GroupBox>("grpTypes").Text);
                Assert.Equal("Documents bureautiques", h.Get<CheckBox>("catOffice").Text);
                Assert.Equal("Activer le déplacement des fichiers", h.Get<CheckBox>("chkEnableMove").Text);
                // Count labels keep their number across the switch; only the wording around it
                // changes.
                Assert.Equal("54 sélectionné(s)", h.Get<Label>("lblSelOffice").Text);
                Assert.Equal("(désactivé)", h.Get<Label>("lblSelAdobe").Text);
                Assert.Equal("Prêt.", h.Get<Label>("lblStatus").Text);
                Assert.Equal("Tout", allButton.Text);

                // Going back to index 0 must restore English, which proves the switch works in
                // both directions.
                language.SelectedIndex = 0;
                Assert.StartsWith("Welcome to DupliCasa", h.Log);
                Assert.Equal("Scan", h.Get<Button>("btnScan").Text);
                Assert.Equal("Office documents", h.Get<CheckBox>("catOffice").Text);
                Assert.Equal("54 selected", h.Get<Label>("lblSelOffice").Text);
                Assert.Equal("All", allButton.Text);
            }
        }

        [Fact]
        public void FileTypeBoxesAndDropdownKeepTheSummaryCurrent()
        {
            using (var h = new Harness())
            {
                var office = h.Get<CheckBox>("catOffice");
                var summary = h.Get<Label>("lblSelOffice");
                var drop = h.Get<ExtensionsDropDown>("ddOffice");
                // Unchecking the category both replaces the count with the disabled text and
                // disables its dropdown button; rechecking brings back the full 54.
                office.Checked = false;
                Assert.Equal("(disabled)", summary.Text);
                Assert.False(h.Get<Button>("btnDropOffice").Enabled);
                office.Checked = true;
                Assert.Equal("54 selected", summary.Text);

                // The dropdown is opened first, and messages are pumped after each change so its
                // events reach the summary label before the label is read.
                h.Get<Button>("btnDropOffice").PerformClick();
                Application.DoEvents();
                // Unchecking one item drops the count by one, 54 to 53; None then sets it to 0 and
                // All restores 54.
                Harness.Field<CheckedListBox>(drop, "_list").SetItemChecked(0, false);
                Application.DoEvents();
                Assert.Equal("53 selected", summary.Text);
                Harness.Field<Button>(drop, "_btnNone").PerformClick();
                Application.DoEvents();
                Assert.Equal("0 selected", summary.Text);
                Harness.Field<Button>(drop, "_btnAll").PerformClick();
                Application.DoEvents();
                Assert.Equal("54 selected", summary.Text);
            }
        }

        [Fact]
        public void TypeFileBesideTheExecutableFillsTheCategories()
        {
            // The type file must exist before the Harness creates the form, because the counts are
            // already set when the form first shows.
            string typeFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "type-fichier01.txt");
            try
            {
                // Each dot-prefixed line goes into the category named by the heading above it,
                // giving Office 2 (.doc, .odt) and Archives 1 (.zip).
                File.WriteAllText(typeFile, "// Documents bureautiques\n.doc\n.odt\n// Archives\n.zip\n");
                using (var h = new Harness())
                {
                    Assert.Equal("2 selected", h.Get<Label>("lblSelOffice").Text);
                    // A category the file does not mention gets no extensions rather than its
                    // built-in list.
                    Assert.Equal("0 selected", h.Get<Label>("lblSelMedia").Text);
                    Assert.Equal("1 selected", h.Get<Label>("lblSelArchive").Text);
                }

                // Nothing usable in the file: the built-in lists are used.
                File.WriteAllText(typeFile, "// Inconnu\n.doc\n");
                using (var h = new Harness())
                    Assert.Equal("54 selected", h.Get<Label>("lblSelOffice").Text);
            }
            finally
            {
                // Deleting in finally keeps a failed assertion from leaking this type file into
                // later tests.
                File.Delete(typeFile);
            }
        }

        [Fact]
        public void ScanWithoutMovingLogsGroupsAndWritesBothReports()
        {
            using (var h = new Harness())
            {
                // The file aged three days is the older of the matching pair and is logged as the
                // original, even though its name sorts after a.txt.
                string original = h.Write("z.txt", "same text", ageDays: 3);
                string copy = h.Write(Path.Combine("sub", "a.txt"), "same text");
                string other = h.Write("b.txt", "some text");
                // The third copy sits in a folder that ScanWithout makes unreadable; the scan must
                // still reach its summary and report one group.
                string locked = Path.GetDirectoryName(h.Write(Path.Combine("locked", "c.txt"), "same text"));
                h.ScanWithout(locked);

                Assert.Contains("[ORIGINAL] " + original, h.Log);
                Assert.Contains("[DUPLICATE] " + copy, h.Log);
                // b.txt differs from the others by one letter, so it forms no group and never
                // appears in the log.
                Assert.DoesNotContain(other, h.Log);
                Assert.Contains("Groups found: 1", h.Log);
                // With moving off, the duplicate stays in place, yet the duplicates folder is
                // still created to hold the list and simulation reports.
                Assert.Contains("Files moved: 0", h.Log);
                Assert.True(File.Exists(copy));
                // The list report labels each path ORIGINAL or DUPLICATE; the simulation report
                // names the files that a move would take.
                string list = File.ReadAllText(Directory.GetFiles(h.DupFolder, "*-Duplicate-List.txt")[0]);
                Assert.Contains("ORIGINAL : " + original, list);
                Assert.Contains("DUPLICATE : " + copy, list);
                Assert.Contains(copy, File.ReadAllText(Directory.GetFiles(h.DupFolder, "*-Simulation-Duplicates.txt")[0]));
                Assert.Equal(100, h.Get<ProgressBar>("progressBar").Value);
                Assert.Equal("Done.", h.Get<Label>("lblStatus").Text);
            }
        }

        [Fact]
        public void ScanAndMoveKeepsTheTreeAndSkipsTheDuplicatesFolderNextTime()
        {
            using (var h = new Harness())
            {
                // The copy sits in subfolder x; with the tree kept, it lands at x/a.txt inside the
                // duplicates folder while the older original stays where it was.
                string original = h.Write("a.txt", "same text", ageDays: 3);
                string copy = h.Write(Path.Combine("x", "a.txt"), "same text");
                h.Get<CheckBox>("chkEnableMove").Checked = true;
                h.Scan();

                Assert.Contains("Files moved: 1", h.Log);
                Assert.True(File.Exists(original));
                Assert.False(File.Exists(copy));
                Assert.True(File.Exists(Path.Combine(h.DupFolder, "x", "a.txt")));

                // The second scan finds no groups, so the moved copy inside the duplicates folder
                // is not compared against the original again.
                h.Scan();
                Assert.Contains("Groups found: 0", h.Log);
                Assert.Contains("Files moved: 0", h.Log);
            }
        }

        [Fact]
        public void ScanOptionsNarrowOrWidenWhatIsReported()
        {
            using (var h = new Harness())
            {
                // a and b are in the root and c is in subfolder x; all three share content, and
                // single.odt has no partner.
                string a = h.Write("invoice.txt", "same text", ageDays: 3);
                string b = h.Write("Invoice - copy.txt", "same text", ageDays: 2);
                string c = h.Write(Path.Combine("x", "scan01.txt"), "same text");
                string single = h.Write("single.odt", "only one");

                // Same-folder mode compares files only within one folder, so c in x is never
                // paired with the root files.
                h.Get<CheckBox>("chkSameFolderOnly").Checked = true;
                h.Scan();
                Assert.Contains("[DUPLICATE] " + b, h.Log);
                Assert.DoesNotContain(c, h.Log);

                h.Get<CheckBox>("chkSameFolderOnly").Checked = false;
                // Name-pattern mode pairs invoice.txt with Invoice - copy.txt but leaves
                // scan01.txt out even though its content matches.
                h.Get<CheckBox>("chkNamePattern").Checked = true;
                h.Scan();
                Assert.Contains("[ORIGINAL] " + a, h.Log);
                Assert.Contains("[DUPLICATE] " + b, h.Log);
                Assert.DoesNotContain(c, h.Log);

                // Listing all files adds an indented list of every scanned path, including
                // single.odt, which has no duplicate, and scan01.txt, which the name pattern kept
                // out of the groups.
                h.Get<CheckBox>("chkListAllFiles").Checked = true;
                h.Scan();
                Assert.Contains("Scanned files:", h.Log);
                Assert.Contains("  " + single, h.Log);
                Assert.Contains("  " + c, h.Log);
            }
        }

        [Fact]
        public void StopEndsTheScanEarly()
        {
            using (var h = new Harness())
            {
                // Two separate groups of two mean the summary line is written only after both are
                // handled, so stopping during the first keeps it out of the log.
                h.Write("a.txt", "first", ageDays: 3);
                h.Write("b.txt", "first");
                h.Write("c.txt", "second text", ageDays: 3);
                h.Write("d.txt", "second text");
                var stop = h.Get<Button>("btnStop");
                // Each log line waits for the window, so Stop is clicked before the first group
                // is finished.
                h.Get<TextBox>("txtLog").TextChanged += (s, e) =>
                {
                    // The Enabled check keeps the handler from clicking again once the scan has
                    // ended and Stop is disabled.
                    if (stop.Enabled && h.Log.Contains("Duplicates found:")) stop.PerformClick();
                };
                h.Scan();

                // A cancelled scan must hand the controls back just as a finished one does, or
                // Harness.Scan would wait out its 60-second limit.
                Assert.Contains("[CANCELLED] Scan stopped by user.", h.Log);
                Assert.DoesNotContain("Groups found:", h.Log);
                Assert.Equal("Cancelled.", h.Get<Label>("lblStatus").Text);
                Assert.True(h.Get<Button>("btnScan").Enabled);
                Assert.True(h.Get<Button>("btnBrowse").Enabled);
                Assert.False(stop.Enabled);
            }
        }

        [Fact]
        public void ScanChecksTheFolderTypesAndSystemFolders()
        {
            using (var h = new Harness())
            {
                h.Write("a.txt", "same text");
                h.Write("b.txt", "same text");
                // Empty and missing folders both stop at a message box before any scanning; Answer
                // dismisses it and returns its text.
                Assert.Equal("Please choose a valid folder.", h.Answer("OK", () => h.Scan("")));
                Assert.Equal("Please choose a valid folder.", h.Answer("OK", () => h.Scan(Path.Combine(h.Root, "missing"))));

                // /usr/share counts as a system folder; answering Cancel to the warning ends the
                // attempt, so no summary is logged.
                string warning = h.Answer("Cancel", () => h.Scan("/usr/share"));
                Assert.StartsWith("WARNING: You are about to scan a system folder:", warning);
                Assert.DoesNotContain("Groups found", h.Log);

                // With the three enabled categories unchecked no type is left, and the refusal
                // comes before the duplicates folder is created.
                foreach (var name in new[] { "catOffice", "catMedia", "catArchive" })
                    h.Get<CheckBox>(name).Checked = false;
                Assert.Equal("Please select at least one file type.", h.Answer("OK", () => h.Scan()));
                Assert.False(Directory.Exists(h.DupFolder));
            }
        }

        [Fact]
        public void OptionHelpFollowsTheLanguage()
        {
            using (var h = new Harness())
            {
                // The help text sits on both the option checkbox and its info label, and both are
                // set on one shared ToolTip.
                var tips = h.Get<ToolTip>("optionToolTip");
                var option = h.Get<CheckBox>("chkSameFolderOnly");
                var info = h.Get<Label>("infoSameFolderOnly");
                Assert.Equal("Compares only inside each folder. Different folders are NOT compared.", tips.GetToolTip(option));
                Assert.Equal(tips.GetToolTip(option), tips.GetToolTip(info));

                // Changing the language replaces the tooltip text as well.
                h.Get<ComboBox>("cmbLanguage").SelectedIndex = 1;
                Assert.Equal("Compare uniquement à l'intérieur de chaque dossier. Pas de comparaison entre dossiers.", tips.GetToolTip(info));
            }
        }
    }
}
