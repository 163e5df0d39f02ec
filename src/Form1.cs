/*
 * Removes every language variant of a 2018 desktop product package from the machine when OK is
 * clicked. For each entry in the language table, OnClick_OK builds a product code and a packed
 * installer key from the language ID and runs a quiet msiexec uninstall. It then deletes that
 * language's folder under the recorded install location, along with its uninstall,
 * installer-product and settings registry keys, and repeats the registry and folder steps under
 * Wow6432Node paths on a 64-bit OS. After the loop, a fixed product pair with no language ID is
 * removed the same way, except that its whole install folder and the shared settings keys are
 * deleted. Cancel only closes the form.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace TallaTo
{
    /// <summary>
    /// One row of the language table: a display name, a three-letter code, a region code used both
    /// as a folder name and as a settings subkey name, and the numeric language ID string that is
    /// spliced into the product code and the packed installer key.
    /// </summary>
    public class LANGUAGE
    {
        public string strLanguage { get; set; }
        public string strAbbrLan  { get; set; }
        public string strRegionCode { get; set; }
        public string strLanguageID { get; set; }
        public LANGUAGE (string language, string abbrLan, string regionCode, string lanID)
        {
            strLanguage = language;
            strAbbrLan = abbrLan;
            strRegionCode = regionCode;
            strLanguageID = lanID;
        }
    }

    public class Form1 : Form
    {
        private System.ComponentModel.IContainer components;
        private Button button1;
        private Button button2;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;

        /// <summary>
        /// Table that drives the uninstall loop; its order only sets the order of the uninstalls.
        /// Adding a row makes OnClick_OK uninstall and clean up that language too, and no entry is
        /// checked, so a region code must be a plain folder and key name.
        /// </summary>
        private List<LANGUAGE> m_LanguageList = new List<LANGUAGE> ()
        {
            new LANGUAGE("English", "ENU", "en-US", "1033"),
            new LANGUAGE("Simplify Chinese", "CHS", "zh-CN", "2052"),
            new LANGUAGE("Traditional Chinese", "CHT", "zh-TW", "1028"),
            new LANGUAGE("Czech", "CSY", "cs-CZ", "1029"),
            new LANGUAGE("German", "DEU", "de-DE", "1031"),
            new LANGUAGE("Spanish", "ESN", "es-ES", "3082"),
            new LANGUAGE("French", "FRA", "fr-FR", "1036"),
            new LANGUAGE("Hungarian", "HUN", "hu-hu", "1038"),
            new LANGUAGE("Italian", "ITA", "it-IT", "1040"),
            new LANGUAGE("Japanese", "JPN", "ja-JP", "1041"),
            new LANGUAGE("Korean", "KOR", "ko-KR", "1042"),
            new LANGUAGE("Polish", "PLK", "pl-PL", "1045"),
            new LANGUAGE("Portuguese", "PTB", "pt-BR", "1046"),
            new LANGUAGE("Russian", "RUS", "ru-RU", "1049"),
            new LANGUAGE("Turkish", "TRK", "tr-TR", "1055")
        };

        public Form1 ()
        {
            this.InitializeComponent ();
        }

        /// <summary>
        /// Reverses the character order, e.g. "2052" becomes "2502"; used to place the language ID
        /// into the packed installer key.
        /// </summary>
        string ReverseString (string strSource)
        {
            var strChars = strSource.ToCharArray ();
            Array.Reverse (strChars);
            return new string (strChars);
        }

        /// <summary>
        /// Steps run strictly in sequence on the calling thread, and each msiexec process is
        /// awaited before its registry cleanup. Nothing is caught, so an exception from any step (a
        /// failed process start, a denied key or folder) stops the remaining languages and skips
        /// the closing message.
        /// </summary>
        private void OnClick_OK (Object sender, EventArgs e)
        {
            String path = null;
            String strKey = null;
            foreach (LANGUAGE lan in m_LanguageList)
            {
                //Uninstall
                String proId = string.Format("7AF90EB2-A001-{0}-A101-238F381B13D2", lan.strLanguageID);
                // For "1033" the product code becomes 7AF90EB2-A001-1033-A101-238F381B13D2 and
                // this key becomes 2BE09FA7100A33011A1032F883B1312D, with the reversed ID taking
                // the four characters in the middle.
                String icadRegCode = string.Format("2BE09FA7100A{0}1A1032F883B1312D", ReverseString(lan.strLanguageID));
                // /x uninstalls the braced product code, /quiet shows no UI and /norestart
                // suppresses a reboot; keepuserdata=yes is passed to the package as a property.
                // The msiexec exit code is not read, so cleanup proceeds even when the product was
                // not installed.
                String strArgs = "/x {" + proId + "} /quiet /norestart keepuserdata=yes";

                Process pro = Process.Start("msiexec.exe", strArgs);
                pro.WaitForExit();
                pro.Close();

                //32bit
                strKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{" + proId + "}";
                // Read after the uninstall; if the uninstall already removed this entry,
                // OpenSubKey returns null, the folder step is skipped and only the deletions below
                // run.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(strKey))
                {
                    if (key != null && key.GetValue("InstallLocation") != null)
                    {
                        path = key.GetValue("InstallLocation").ToString();

                        // Only the region subfolder goes, e.g. <InstallLocation>\en-US, leaving
                        // the shared install folder in place for the other languages.
                        if (!string.IsNullOrEmpty(path) && Directory.Exists(path + "\\" + lan.strRegionCode))
                        {
                            Directory.Delete(path + "\\" + lan.strRegionCode, true);
                        }
                    }

                    // With false as the second argument, each deletion does nothing instead of
                    // throwing when the key is absent, so languages that were never installed pass
                    // through without error.
                    Registry.LocalMachine.DeleteSubKeyTree(strKey, false);
                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Classes\Installer\Products\" + icadRegCode, false);
                    Registry.ClassesRoot.DeleteSubKeyTree(@"Installer\Products\" + icadRegCode, false);
                    Registry.LocalMachine.DeleteSubKeyTree(@"Software\EVNOTEC\ZWCAD\2018\" + lan.strRegionCode, false);
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\EVNOTEC\ZWCAD\2018\" + lan.strRegionCode, false);
                }
                // Same steps against the Wow6432Node paths; the ClassesRoot deletion repeats the
                // one above and does nothing if that one already removed the key.
                if (Environment.Is64BitOperatingSystem)
                {
                    strKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{" + proId + "}";
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(strKey))
                    {
                        if (key != null && key.GetValue("InstallLocation") != null)
                        {
                            path = key.GetValue("InstallLocation").ToString();

                            if (!string.IsNullOrEmpty(path) && Directory.Exists(path + "\\" + lan.strRegionCode))
                            {
                                Directory.Delete(path + "\\" + lan.strRegionCode, true);
                            }
                        }

                        Registry.LocalMachine.DeleteSubKeyTree(strKey, false);
                        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\Classes\Installer\Products\" + icadRegCode, false);
                        Registry.ClassesRoot.DeleteSubKeyTree(@"Installer\Products\" + icadRegCode, false);
                        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\EVNOTEC\ZWCAD\2018\" + lan.strRegionCode, false);
                        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Wow6432Node\EVNOTEC\ZWCAD\2018\" + lan.strRegionCode, false);
                    }
                }
            }

            //CHS Fix
            string proId2052 = "7AF90EB2-A001-0000-A001-238F381B13D2";
            // This pair has zeros where the loop puts a language ID; the A200 code is only removed
            // from the registry and is never passed to msiexec.
            string proId2052Ext = "7AF90EB2-A001-0000-A200-238F381B13D2";
            String icadRegCode2052 = "2BE09FA7100A00000A1032f883B1312D";

            strKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{" + proId2052 + "}";
            String strArgs2052 = "/x {" + proId2052 + "} /quiet /norestart keepuserdata=yes";

            Process pro2052 = Process.Start("msiexec.exe", strArgs2052);
            pro2052.WaitForExit();
            pro2052.Close();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(strKey))
            {
                if (key != null && key.GetValue("InstallLocation") != null)
                {
                    path = key.GetValue("InstallLocation").ToString();

                    // Unlike in the loop, the whole install location is deleted recursively rather
                    // than one region folder.
                    if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                }
                Registry.LocalMachine.DeleteSubKeyTree(strKey, false);
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{" + proId2052Ext + "}", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Classes\Installer\Products\" + icadRegCode2052, false);
                Registry.ClassesRoot.DeleteSubKeyTree(@"Installer\Products\" + icadRegCode2052, false);
                // Removes the entire 2018 settings keys for all languages, plus the ZRX\2018 key,
                // from both the machine and the user hives.
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\EVNOTEC\ZWCAD\2018", false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\EVNOTEC\ZWCAD\2018", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\EVNOTEC\ZWCAD\ZRX\2018", false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\EVNOTEC\ZWCAD\ZRX\2018", false);
            }

            // 64-bit repeat of the fixed-pair cleanup; msiexec is not run a second time here.
            if (Environment.Is64BitOperatingSystem)
            {
                strKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{" + proId2052 + "}";
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(strKey))
                {
                    if (key != null && key.GetValue("InstallLocation") != null)
                    {
                        path = key.GetValue("InstallLocation").ToString();
                        
                        if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                        {
                            Directory.Delete(path, true);
                        }
                    }
                       
                    Registry.LocalMachine.DeleteSubKeyTree(strKey, false);
                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{" + proId2052Ext + "}", false);
                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\Classes\Installer\Products\" + icadRegCode2052, false);
                    Registry.ClassesRoot.DeleteSubKeyTree(@"Installer\Wow6432Node\Products\" + icadRegCode2052, false);
                    Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\EVNOTEC\ZWCAD\2018", false);
                    Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\EVNOTEC\ZWCAD\ZRX\2018", false);
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\Wow6432Node\EVNOTEC\ZWCAD\2018", false);
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\Wow6432Node\EVNOTEC\ZWCAD\ZRX\2018", false);
                }
            }


            // Reached only when every step above completed without an exception.
            MessageBox.Show("Fix over");
            this.Close();
        }
    
        private void OnClick_Cancel(Object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// components is never assigned in InitializeComponent, so it stays null and only the base
        /// disposal runs.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose ();
            }
            base.Dispose (disposing);
        }

        /// <summary>
        /// Builds the fixed layout: OK is wired to OnClick_OK and Cancel to OnClick_Cancel, while
        /// the two images and the icon are loaded by name from the form's resources. Layout is
        /// suspended while the controls are configured, and BeginInit/EndInit bracket the picture
        /// boxes so their settings apply together.
        /// </summary>
        private void InitializeComponent ()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.button1 = new Button();
            this.button2 = new Button();
            this.pictureBox1 = new PictureBox();
            this.pictureBox2 = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(313, 205);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.OnClick_OK);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(395, 204);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 1;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.OnClick_Cancel);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(120, 21);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(372, 159);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(38, 61);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(48, 48);
            this.pictureBox2.TabIndex = 3;
            this.pictureBox2.TabStop = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(49, 56, 65);
            this.ClientSize = new System.Drawing.Size(522, 244);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "TallaTo 2018";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
