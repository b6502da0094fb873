/*
 * Bindable progress value, total and speed text; the toolkit generates the public Value, Total and
 * Speed properties from these fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SyvaTro.VirtualGolfInstaller.ViewModels;

internal partial class ProgressViewModel : ViewModel
{
    [ObservableProperty]
    private double _value;

    [ObservableProperty]
    private double _total;

    [ObservableProperty]
    private string _speed;
}
