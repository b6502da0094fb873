/*
 * Base view model that provides a design-mode flag, an observable title and the dispatcher of the
 * creating thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace SyvaTro.VirtualGolfInstaller.ViewModels;

internal partial class ViewModel : ObservableObject
{
    /// <summary>
    /// Design mode is read from the default metadata value of the designer property for
    /// FrameworkElement.
    /// </summary>
    public static bool IsInDesignMode { get; } = (bool)DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement)).Metadata.DefaultValue;

    protected T DesignModeValueOrNull<T>(T value) => IsInDesignMode ? value : default;

    [ObservableProperty]
    private string _title;

    /// <summary>
    /// Captured when the view model is created, so it belongs to whichever thread constructed it.
    /// </summary>
    public Dispatcher Dispatcher { get; } = Dispatcher.CurrentDispatcher;
}
