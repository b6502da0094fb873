/*
 * Opens the course picker on a new CourseViewModel and applies the picked courses only when the
 * dialog is confirmed.
 */
using System.Windows;
using System.Windows.Controls;
using SyvaTro.VirtualGolfInstaller.ViewModels;

namespace SyvaTro.VirtualGolfInstaller.Views;

public partial class DownloadView : UserControl
{
    public DownloadView()
    {
        this.InitializeComponent();
    }

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
        // If the context is not a MainViewModel, the click does nothing.
        if (DataContext is MainViewModel vm)
        {
            Program.Telemetry.TrackPageView("CourseSelection");
            var ctx = new CourseViewModel(vm);
            var result = new CourseWindow { Owner = Window.GetWindow(this), DataContext = ctx }.ShowDialog();
            // A false or null result discards the edits, because they live only in ctx.
            if (result == true)
                ctx.ApplySelection();
        }
    }
}
