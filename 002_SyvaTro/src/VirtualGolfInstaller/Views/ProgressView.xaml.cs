/*
 * Code-behind for a progress view with no logic of its own; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using SyvaTro.VirtualGolfInstaller.ViewModels;

namespace SyvaTro.VirtualGolfInstaller.Views;

public partial class ProgressView : UserControl
{
    public ProgressView()
    {
        this.InitializeComponent();
    }
}
