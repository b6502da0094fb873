/*
 * Working copy of the course selection for the picker dialog. It starts from the main view model's
 * saved identifiers, matched against the course resources, and keeps a title summary current as
 * the set changes. Select featured replaces the set with the courses listed in TaggedCourses.News.
 * Nothing reaches MainViewModel until ApplySelection copies the identifiers back.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyvaTro.Api.Range.Abstractions.Models.License;
using SyvaTro.Helpers;

namespace SyvaTro.VirtualGolfInstaller.ViewModels;

internal partial class CourseViewModel : ViewModel
{
    private readonly MainViewModel _main;

    public CourseViewModel(MainViewModel main)
    {
        _main = main;

        // get copy of previous selections      
        var selected = _main.SelectedCourses.ToHashSet();
        // Saved identifiers with no matching course are dropped, and the order follows Courses
        // rather than the saved order.
        SelectedCourses = new ObservableCollection<Resource>(Courses.Where(x => selected.Contains(x.Identifier)));
        SelectedCourses.CollectionChanged += SelectedCoursesOnCollectionChanged;
        // Called once by hand so the summary is set before the window first binds its title.
        SelectedCoursesOnCollectionChanged(null, null);

        Featured            = main.TaggedCourses.Collection;
        SelectFeaturedCommand = new RelayCommand(() =>
                                                 {
                                                     Program.Telemetry.TrackEvent("TopGlobal");
                                                     // Clear then one Add per course raises a change for
                                                     // each step, and every change rebuilds the summary.
                                                     SelectedCourses.Clear();
                                                     foreach (var course in Courses.Where(c => main.TaggedCourses.News.Contains(c.Identifier)))
                                                         SelectedCourses.Add(course);
                                                 },
                                                 () => main.TaggedCourses.News?.Length > 0);
    }

    /// <summary>
    /// With 3 of 20 courses selected, the title reads "Select courses (3 of 20 selected - Total
    /// size of …)". The size is the sum of the three sizes, formatted by FormatFileSize.
    /// </summary>
    private void SelectedCoursesOnCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs? e) =>
        SelectionSummary = $"Select courses ({SelectedCourses.Count} of {Courses.Count} selected - Total size of {FileSystem.FormatFileSize(SelectedCourses.Sum(x => x.Size))})";

    [ObservableProperty] public string _selectionSummary;

    /// <summary>
    /// Courses is read from the main view model's resources each time rather than copied.
    /// </summary>
    public IList<Resource> Courses => _main.Resources?.GetValueOrDefault(Model.ResourceType.Course) ?? Array.Empty<Resource>();

    public ObservableCollection<Resource> SelectedCourses { get; }
    public string                         Featured        { get; }

    public RelayCommand SelectFeaturedCommand { get; }

    public void ApplySelection()
    {
        // ToArray creates a new array, so later edits to SelectedCourses do not change the stored
        // selection.
        _main.SelectedCourses = SelectedCourses.Select(x => x.Identifier).ToArray();

        Program.Telemetry.TrackEvent("SelectedCourses",null,new Dictionary<string, double>() { {"count",SelectedCourses.Count } });
    }
}
