using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Serenade.Tests
{
    public class InstallerTests
    {
        // The installer, a program of its own, run in an application domain of its own (its exit
        // closes every window of its domain) from its build folder, where msiexec.exe and the
        // package lie beside it
        public class Installer : MarshalByRefObject
        {
            Form wizard;
            Thread ui;

            public void Start()
            {
                Type type = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CynolorDJInstaller.exe")).GetType("NorvoRa.SerenadeInstaller.formWelcome");
                var shown = new ManualResetEvent(false);
                ui = new Thread(() =>
                {
                    wizard = (Form)Activator.CreateInstance(type);
                    wizard.Shown += (s, e) => shown.Set();
                    Application.Run(wizard);
                }) { IsBackground = true };
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                shown.WaitOne(30000);
            }

            Button Button(string name)
            {
                return Gui.Field<Button>(wizard, name);
            }

            public void Click(string button)
            {
                Button b = Button(button);
                wizard.BeginInvoke((Action)(() => b.PerformClick()));
                Thread.Sleep(500);
            }

            public string Text(string control)
            {
                Control c = Gui.Field<Control>(wizard, control);
                return (string)wizard.Invoke((Func<string>)(() => c.Text + (c.Enabled ? "" : " (disabled)")));
            }

            // Its message box answered with one of its buttons
            public void Answer(string button)
            {
                Thread.Sleep(500);
                foreach (Form box in Application.OpenForms)
                    if (box.GetType().Name == "MessageBoxForm")
                        foreach (Control b in box.Controls)
                            if (b is Button && b.Text.Replace("&", "") == button)
                                box.BeginInvoke((Action)(() => ((Button)b).PerformClick()));
                Thread.Sleep(500);
            }

            public bool Ended()
            {
                return ui.Join(30000);
            }
        }

        static Installer Start(Sandbox box)
        {
            Environment.SetEnvironmentVariable("MSIEXEC_ROOT", box.Root);
            string folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../NorvoRa.SerenadeInstaller/bin/Debug/net48"));
            // msiexec.exe, Windows Installer's stand-in, is found on the PATH
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(folder))
                Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            AppDomain domain = AppDomain.CreateDomain("installer", null, new AppDomainSetup { ApplicationBase = folder });
            var installer = (Installer)domain.CreateInstanceFromAndUnwrap(typeof(Installer).Assembly.Location, typeof(Installer).FullName);
            installer.Start();
            return installer;
        }

        [Fact]
        public void NextInstallsTheProgramAndLaunchStartsIt()
        {
            var box = new Sandbox();
            Sandbox.InstallITunes();
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Cynolor", false);
            Installer installer = Start(box);
            installer.Click("cmdNext");
            Assert.True(Win32Tests.Until(() => installer.Text("cmdNext") == "&Launch", 30000));

            RegistryKey product = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Cynolor\Cynolor DJ");
            Assert.Equal("1.30.0.0", product.GetValue("Version"));
            string installed = Path.Combine((string)product.GetValue("Location"), "CynolorDJ.exe");
            Assert.StartsWith(box.Root, installed);
            Assert.True(File.Exists(installed));

            installer.Click("cmdNext");
            Assert.True(installer.Ended());
            Process started = null;
            Assert.True(Win32Tests.Until(() => (started = Array.Find(Process.GetProcesses(), p => Launched(p, installed))) != null));
            started.Kill();
        }

        static bool Launched(Process process, string exe)
        {
            try
            {
                return File.ReadAllText("/proc/" + process.Id + "/cmdline").Contains(exe);
            }
            catch (Exception)
            {
                return false;
            }
        }

        [Fact]
        public void WithoutITunesTheITunesPageShowsAndNextStaysDisabled()
        {
            var box = new Sandbox();
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Apple Computer, Inc.\iTunes", false);
            Installer installer = Start(box);
            installer.Click("cmdNext");
            Assert.Equal("iTunes is not installed on this computer", installer.Text("lblBannerText"));
            Assert.Equal("&Next > (disabled)", installer.Text("cmdNext"));
            installer.Click("cmdCancel");
            installer.Answer("Yes");
            Assert.True(Win32Tests.Until(() => installer.Text("cmdCancel") == "&Close"));
        }

        // The product key as an installed program of this version leaves it
        static void Installed(Sandbox box, string version)
        {
            RegistryKey product = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Cynolor\Cynolor DJ");
            product.SetValue("Version", version);
            product.SetValue("Location", Path.Combine(box.Root, "Cynolor DJ") + "/");
            product.Close();
        }

        [Fact]
        public void AnUpgradeOfAnOlderVersionEndsOnInstallationComplete()
        {
            var box = new Sandbox();
            Sandbox.InstallITunes();
            Installed(box, "1.29.0.0");
            Installer installer = Start(box);
            installer.Click("cmdNext");
            Assert.True(Win32Tests.Until(() => installer.Text("lblBannerText").EndsWith("Installation Complete"), 30000));
            Assert.Equal("1.30.0.0", Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Cynolor\Cynolor DJ").GetValue("Version"));
            installer.Click("cmdCancel");
            Assert.True(installer.Ended());
        }

        [Fact]
        public void ANewerVersionInstalledShowsTheOlderVersionPageAndCloseExits()
        {
            var box = new Sandbox();
            Sandbox.InstallITunes();
            Installed(box, "9.0.0.0");
            Installer installer = Start(box);
            installer.Click("cmdNext");
            Assert.Contains("older version", installer.Text("lblInstruction"));
            installer.Click("cmdCancel");
            Assert.True(installer.Ended());
        }
    }
}
