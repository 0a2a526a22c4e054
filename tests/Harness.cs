using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DupliCasa.Tests
{
    /// <summary>
    /// A shown MainForm, created as Program creates it, and a scan folder of its own.
    /// </summary>
    internal sealed class Harness : IDisposable
    {
        public readonly MainForm Form;
        public readonly string Root;

        public Harness()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Root = Path.Combine(Path.GetTempPath(), "duplicasa-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Form = new MainForm();
            Form.Show();
            Application.DoEvents();
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public T Get<T>(string name)
        {
            return Field<T>(Form, name);
        }

        public string Log => Get<TextBox>("txtLog").Text;

        public string DupFolder => Path.Combine(Root, "!DupliCasa_Duplicates");

        /// <summary>
        /// Writes a file under the scan folder; a file aged more days counts as older.
        /// </summary>
        public string Write(string relative, string content, int ageDays = 0)
        {
            string path = Path.Combine(Root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            if (ageDays > 0) File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddDays(-ageDays));
            return path;
        }

        /// <summary>
        /// Types the folder, clicks Scan and pumps messages until the scan has ended.
        /// </summary>
        public void Scan(string folder = null)
        {
            Get<TextBox>("txtFolder").Text = folder ?? Root;
            var scan = Get<Button>("btnScan");
            scan.PerformClick();
            var until = DateTime.Now.AddSeconds(60);
            while (!scan.Enabled && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            Application.DoEvents();
        }

        [DllImport("libc")]
        private static extern int chmod(string path, int mode);

        [DllImport("libc")]
        private static extern int geteuid();

        [DllImport("libc")]
        private static extern int seteuid(int uid);

        /// <summary>
        /// Scans as a user who may not open the given subfolder; root, who opens any folder,
        /// scans as nobody.
        /// </summary>
        public void ScanWithout(string locked)
        {
            bool root = geteuid() == 0;
            chmod(locked, 0);
            if (root)
            {
                chmod(Root, Convert.ToInt32("777", 8));
                seteuid(65534);
            }
            try
            {
                Scan();
            }
            finally
            {
                if (root) seteuid(0);
                chmod(locked, Convert.ToInt32("755", 8));
            }
        }

        /// <summary>
        /// Runs an action that opens a modal dialog, answers it with the named button and returns
        /// the message it showed (Mono's message box keeps it in msgbox_text).
        /// </summary>
        public string Answer(string button, Action open)
        {
            string said = null;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f == Form) continue;
                    timer.Stop();
                    var text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    said = text?.GetValue(f) as string;
                    foreach (Control c in f.Controls)
                        if (c is Button b && b.Text == button) b.PerformClick();
                    return;
                }
            };
            timer.Start();
            open();
            timer.Dispose();
            return said;
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            Directory.Delete(Root, true);
        }
    }
}
