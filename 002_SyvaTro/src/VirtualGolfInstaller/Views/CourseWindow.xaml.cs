/*
 * Course picker dialog. The buttons select or clear every list item, and OK closes with a true
 * result so the caller applies the choice.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyvaTro.VirtualGolfInstaller.Views;

public partial class CourseWindow : Window
{
    public CourseWindow()
    {
        this.InitializeComponent();
    }

    private void SelectAll_OnClick(object sender, RoutedEventArgs e) => ListBox.SelectAll();

    private void DeselectAll_OnClick(object sender, RoutedEventArgs e) => ListBox.UnselectAll();

    /// <summary>
    /// Setting DialogResult closes a window shown with ShowDialog.
    /// </summary>
    private void SubmitButton_OnClick(object sender, RoutedEventArgs e) => this.DialogResult = true;
}
