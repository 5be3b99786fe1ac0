/*
 * Runs the installer custom action against a throw-away folder tree. It checks that the INI file
 * found under targetPath overwrites the one already in the data folder.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Xunit;

namespace InstallerCustomActionTests
{
    public class InstallerCustomActionTests
    {
        [Fact]
        public void Install_IniInTargetPath_ReplacesIniInDataFolder()
        {
            // Linux では C:\PowdImpedMeas\Data は作業フォルダ内の同名フォルダになる
            string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string target = Path.Combine(work, "target");
            // On Windows, Path.Combine returns the rooted second path as it is. Elsewhere, the
            // backslash name is not rooted, so it is joined under work.
            string data = Path.Combine(work, @"C:\PowdImpedMeas\Data");
            Directory.CreateDirectory(target);
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(target, "PowdImpedMeasApp.ini"), "[new]");
            File.WriteAllText(Path.Combine(data, "PowdImpedMeasApp.ini"), "[old]");

            string cwd = Environment.CurrentDirectory;
            try
            {
                // The current directory is process-wide. It is pointed at work only for the call
                // and restored in finally, even if Install throws.
                Environment.CurrentDirectory = work;
                var action = new InstallerCustomAction();
                // InstallContext is given no log file and a single targetPath parameter, which the
                // action reads.
                action.Context = new InstallContext(null, new[] { "targetPath=" + target });
                action.Install(new Hashtable());
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }

            Assert.Equal("[new]", File.ReadAllText(Path.Combine(data, "PowdImpedMeasApp.ini")));
            Directory.Delete(work, true);
        }
    }
}
