/*
 * Main window that creates and owns its MainViewModel. Closing while work runs asks the view model
 * to stop. If it is still running, the close is cancelled and retried once IsRunning turns false.
 */
using System.ComponentModel;
using System.Windows;
using SyvaTro.VirtualGolfInstaller.ViewModels;

namespace SyvaTro.VirtualGolfInstaller.Views;

public partial class MainWindow : Window
{
    private readonly MainViewModel _vm;

    public MainWindow()
    {
        this.InitializeComponent();
        this.DataContext = _vm = new MainViewModel();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        if (_vm.IsRunning)
        {
            // The handler is attached before Stop so that a change raised during Stop is not
            // missed.
            _vm.PropertyChanged += OnViewModelPropertyChanged;
            _vm.Stop();
            if (_vm.IsRunning)
                e.Cancel = true;
        }

        base.OnClosing(e);
    }


    void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        if (args.PropertyName == nameof(MainViewModel.IsRunning) && !_vm.IsRunning)
            Dispatcher.InvokeAsync(Close);
    }
}
