/*
 * Stand-in for Ookii.Dialogs.Wpf's folder picker, which is not served. It offers the two members
 * the installer calls and hands on to WPF's own folder dialog (Windows only).
 */
namespace Ookii.Dialogs.Wpf;

public class VistaFolderBrowserDialog
{
    public string SelectedPath { get; set; }

    public bool? ShowDialog()
    {
        var dialog = new Microsoft.Win32.OpenFolderDialog { InitialDirectory = SelectedPath };
        var result = dialog.ShowDialog();

        if (result == true)
            SelectedPath = dialog.FolderName;

        return result;
    }
}
