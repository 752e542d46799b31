// Stand-in for Windows Installer (msiexec.exe), a host these machines lack. It installs the
// package the build makes beside the installer (CynolorDJInstall.msi: the main program's output,
// zipped) as the real package does: the files into TARGETDIR, then HKLM SOFTWARE\Cynolor\Cynolor DJ
// "Version" (the program's version) and "Location" (the folder). The repair form, without
// TARGETDIR, installs again where Location says. A Windows path "C:\..." lands under
// $MSIEXEC_ROOT (default /). /l*v <log> writes what it did to the log.
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Win32;

static class Msiexec
{
    const string ProductKey = @"SOFTWARE\Cynolor\Cynolor DJ";

    // A path of the wizard's, on this machine
    static string Local(string path)
    {
        Match drive = Regex.Match(path.Trim(), @"^[A-Za-z]*:\\");
        if (drive.Success)
            path = (Environment.GetEnvironmentVariable("MSIEXEC_ROOT") ?? "") + "/" + path.Trim().Substring(drive.Length);
        return path.Replace('\\', '/');
    }

    static int Main(string[] args)
    {
        string package = null, log = null, target = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i].Equals("/I", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                package = Local(args[++i]);
            else if (args[i].StartsWith("/l", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                log = Local(args[++i]);
            else if (args[i].StartsWith("TARGETDIR=", StringComparison.OrdinalIgnoreCase))
                target = Local(args[i].Substring("TARGETDIR=".Length));
        }
        using (TextWriter output = log == null ? TextWriter.Null : new StreamWriter(log))
        {
            if (package == null || !File.Exists(package))
            {
                output.WriteLine("No package: " + package);
                return 1619;
            }
            RegistryKey product = Registry.LocalMachine.CreateSubKey(ProductKey);
            if (target == null)
                target = Local((string)product.GetValue("Location", ""));
            Directory.CreateDirectory(target);
            using (ZipArchive zip = ZipFile.OpenRead(package))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string file = Path.Combine(target, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    if (entry.Name.Length > 0)
                        entry.ExtractToFile(file, true);
                    output.WriteLine("Installed " + file);
                }
            }
            string version = AssemblyName.GetAssemblyName(Path.Combine(target, "CynolorDJ.exe")).Version.ToString();
            product.SetValue("Version", version);
            product.SetValue("Location", target.TrimEnd('/') + "/");
            output.WriteLine("Version " + version + ", Location " + target);
        }
        return 0;
    }
}
