/*
 * Code-behind for a view bound to the main view model; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyvaTro.VirtualGolfInstaller.Views;

public partial class InstallView : UserControl
{
    public InstallView()
    {
        this.InitializeComponent();
    }
}
