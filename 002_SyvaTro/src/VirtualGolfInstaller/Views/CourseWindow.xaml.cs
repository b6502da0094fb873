/*
 * Course picker dialog. The buttons select or clear every list item, and OK closes with a true
 * result so the caller applies the choice. The list's selection and the view model's
 * SelectedCourses follow each other both ways.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using SyvaTro.Api.Range.Abstractions.Models.License;
using SyvaTro.VirtualGolfInstaller.ViewModels;

namespace SyvaTro.VirtualGolfInstaller.Views;

public partial class CourseWindow : Window
{
    public CourseWindow()
    {
        this.InitializeComponent();
    }

    private void SelectAll_OnClick(object sender, RoutedEventArgs e) => ListBox.SelectAll();

    private void DeselectAll_OnClick(object sender, RoutedEventArgs e) => ListBox.UnselectAll();

    private CourseViewModel ViewModel => (CourseViewModel)DataContext;

    private bool _syncing;

    private void ListBox_OnLoaded(object sender, RoutedEventArgs e)
    {
        ShowSelection(null, null);
        ViewModel.SelectedCourses.CollectionChanged += ShowSelection;
    }

    /// <summary>
    /// Selects in the list what the view model holds, at the start and after it changes (such as
    /// when the featured courses replace the selection).
    /// </summary>
    private void ShowSelection(object? sender, NotifyCollectionChangedEventArgs? e)
    {
        if (_syncing) return;
        _syncing = true;
        ListBox.SelectedItems.Clear();
        foreach (var course in ViewModel.SelectedCourses)
            ListBox.SelectedItems.Add(course);
        _syncing = false;
    }

    private void ListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_syncing) return;
        _syncing = true;
        foreach (Resource course in e.RemovedItems)
            ViewModel.SelectedCourses.Remove(course);
        foreach (Resource course in e.AddedItems)
            ViewModel.SelectedCourses.Add(course);
        _syncing = false;
    }

    /// <summary>
    /// Setting DialogResult closes a window shown with ShowDialog.
    /// </summary>
    private void SubmitButton_OnClick(object sender, RoutedEventArgs e) => this.DialogResult = true;
}
