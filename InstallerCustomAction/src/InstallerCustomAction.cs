/*
 * Replaces the INI file in a fixed data folder with the copy from the install target folder,
 * showing a message box on failure.
 */
using System;
using System.IO;
using System.Collections;
using System.Configuration.Install;
using System.Windows.Forms;

[System.ComponentModel.RunInstaller(true)]
public class InstallerCustomAction : Installer
{
    public override void Install(IDictionary stateSaver)
    {
        try
        {
            // A missing targetPath parameter makes Path.Combine throw, which the catch reports.
            String sourceFilePath = Path.Combine(Context.Parameters["targetPath"], "PowdImpedMeasApp.ini");
            String destinationFilePath = Path.Combine(@"C:\PowdImpedMeas\Data", "PowdImpedMeasApp.ini" );

            // Delete the existing INI file
            File.Delete(destinationFilePath);

            // Copy the new INI file
            File.Copy(sourceFilePath, destinationFilePath);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Unable to overwrite PowdImpedMeasApp.ini file.\n(" + ex.Message + ")");
        }

        // Reached even after a failed copy, so installation continues.
        base.Install(stateSaver);
    }
}
