/*
 * Shows a list of UriClass items through UriList, which a navigation parameter can replace; each
 * replacement raises PropertyChanged so bound views refresh.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Navigation;

namespace SnapdragonControl;

public sealed partial class ExtensionsInfoPage : INotifyPropertyChanged
{
    public ObservableCollection<UriClass> UriList
    {
        get => _uriList;
        set
        {
            _uriList = value;
            RaisePropertyChanged(nameof(UriList));
        }
    }

    /// <summary>
    /// Starts empty so bindings have a collection before any navigation.
    /// </summary>
    private ObservableCollection<UriClass> _uriList = new();

    public ExtensionsInfoPage()
    {
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);

        // A null parameter or any other type leaves the current list unchanged.
        if (e.Parameter is ObservableCollection<UriClass> uriList)
            UriList = uriList;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void RaisePropertyChanged(string property)
    {
        // Does nothing when no handler is subscribed.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }
}
