/*
 * Drives Form1 in-process through its controls. One test checks the loaded images and icon, one
 * checks that the cancel button disposes the window, and one checks that the OK button clears
 * registry keys and folders the test seeds beforehand. The OK test redirects the Mono registry
 * into a temporary folder. It then clicks while a timer dismisses the window the click opens.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace TallaTo.Tests
{
    // Needs an X display, stubs/ first on PATH and MONO_IOMAP=all, as the README's test command sets.
    public class Form1Tests
    {
        /// <summary>
        /// The OK test seeds uninstall entries under this native path and under Uninstall64, the
        /// 32-bit Wow6432Node view.
        /// </summary>
        const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        const string Uninstall64 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";
        const string Settings = @"Software\EVNOTEC\ZWCAD\";

        [Fact]
        public void WindowOpensWithItsPicturesAndIcon ()
        {
            using (var form = new Form1 ())
            {
                // The window must be shown before checking Visible; the sizes confirm that the
                // embedded images and the icon were loaded.
                form.Show ();
                Assert.True (form.Visible);
                Assert.Equal (new Size (372, 159), ((PictureBox)form.Controls["pictureBox1"]).Image.Size);
                Assert.Equal (new Size (48, 48), ((PictureBox)form.Controls["pictureBox2"]).Image.Size);
                Assert.Equal (new Size (16, 16), form.Icon.Size);
            }
        }

        [Fact]
        public void CancelClosesTheWindow ()
        {
            var form = new Form1 ();
            // Showing comes first because Button.PerformClick raises Click only when the button
            // can be selected.
            form.Show ();
            ((Button)form.Controls["button2"]).PerformClick ();
            Assert.True (form.IsDisposed);
        }

        [Fact]
        public void OkRemovesTheLeftoversOfEachInstalledEditionAndTheFixProduct ()
        {
            // Every file and registry hive the test touches lives under this random temporary
            // root, which is deleted in finally.
            string root = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
            Environment.SetEnvironmentVariable ("MONO_REGISTRY_PATH", Path.Combine (root, "registry"));
            // Records the outermost current-user key that does not exist yet, so cleanup deletes
            // only what the test created; if both keys exist, nothing is deleted.
            string fresh = new[] { "Software", @"Software\EVNOTEC" }.FirstOrDefault (k => Registry.CurrentUser.OpenSubKey (k) == null);
            string install = Path.Combine (root, "install"), install64 = Path.Combine (root, "install64"), fix = Path.Combine (root, "fix");
            try
            {
                foreach (string dir in new[] { Path.Combine (install, "en-US"), Path.Combine (install, "de-DE"), Path.Combine (install64, "ja-JP"), fix })
                {
                    Directory.CreateDirectory (dir);
                    File.WriteAllText (Path.Combine (dir, "leftover.txt"), "");
                }
                var keys = new[] {
                    Uninstall + "{7AF90EB2-A001-1033-A101-238F381B13D2}",
                    Uninstall64 + "{7AF90EB2-A001-1041-A101-238F381B13D2}",
                    Uninstall + "{7AF90EB2-A001-1042-A101-238F381B13D2}",
                    Uninstall + "{7AF90EB2-A001-0000-A001-238F381B13D2}",
                    Uninstall + "{7AF90EB2-A001-0000-A200-238F381B13D2}",
                    @"SOFTWARE\Classes\Installer\Products\2BE09FA7100A33011A1032F883B1312D",
                    @"SOFTWARE\Wow6432Node\Classes\Installer\Products\2BE09FA7100A14011A1032F883B1312D",
                    @"SOFTWARE\Classes\Installer\Products\2BE09FA7100A00000A1032F883B1312D",
                    Settings + @"2018\en-US",
                    Settings + @"ZRX\2018",
                    @"Software\Wow6432Node\EVNOTEC\ZWCAD\2018\ja-JP",
                };
                // Only the first four keys get an InstallLocation, paired by index with these
                // directories; the other keys have no value but must still be removed.
                string[] locations = { install, install64, "", fix };
                for (int i = 0; i < keys.Length; i++)
                {
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey (keys[i]))
                    {
                        if (i < locations.Length)
                            key.SetValue ("InstallLocation", locations[i]);
                    }
                }
                // The same product keys are also created through ClassesRoot, along with a
                // current-user settings key, so the click must clear those views too.
                Registry.ClassesRoot.CreateSubKey (@"Installer\Products\2BE09FA7100A33011A1032F883B1312D").Close ();
                Registry.ClassesRoot.CreateSubKey (@"Installer\Products\2BE09FA7100A00000A1032F883B1312D").Close ();
                Registry.CurrentUser.CreateSubKey (Settings + @"2018\en-US").Close ();
                // A settings key for another release serves as a control that must survive the
                // click.
                Registry.LocalMachine.CreateSubKey (Settings + "2019").Close ();

                var form = new Form1 ();
                form.Show ();
                Form box = null;
                // The timer ticks only while a message loop runs, which here means inside the OK
                // click; a tick finds the second window and closes it so PerformClick can return.
                var timer = new Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    box = Application.OpenForms.Cast<Form> ().FirstOrDefault (f => f != form);
                    if (box != null)
                    {
                        timer.Stop ();
                        box.Close ();
                    }
                };
                timer.Start ();
                ((Button)form.Controls["button1"]).PerformClick ();
                timer.Dispose ();

                // A null box means the click returned without ever opening a second window.
                Assert.NotNull (box);
                Assert.True (form.IsDisposed);
                Assert.All (keys, k => Assert.Null (Registry.LocalMachine.OpenSubKey (k)));
                Assert.Null (Registry.ClassesRoot.OpenSubKey (@"Installer\Products\2BE09FA7100A33011A1032F883B1312D"));
                Assert.Null (Registry.ClassesRoot.OpenSubKey (@"Installer\Products\2BE09FA7100A00000A1032F883B1312D"));
                Assert.Null (Registry.CurrentUser.OpenSubKey (Settings + "2018"));
                Assert.NotNull (Registry.LocalMachine.OpenSubKey (Settings + "2019"));
                Assert.False (Directory.Exists (Path.Combine (install, "en-US")));
                Assert.False (Directory.Exists (Path.Combine (install64, "ja-JP")));
                Assert.False (Directory.Exists (fix));
                // de-DE sits under the same install location as the removed en-US, so removal is
                // expected per language folder, not per install location.
                Assert.True (Directory.Exists (Path.Combine (install, "de-DE")));
            }
            finally
            {
                // Passing false lets DeleteSubKeyTree tolerate a key that is already gone.
                if (fresh != null)
                    Registry.CurrentUser.DeleteSubKeyTree (fresh, false);
                Directory.Delete (root, true);
            }
        }
    }
}
