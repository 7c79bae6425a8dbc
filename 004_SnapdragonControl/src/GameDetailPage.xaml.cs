using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;

namespace SnapdragonControl;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

public sealed partial class GameDetailPage : Page
{
    public GameDetailPage()
    {
        InitializeComponent();

        this.Loaded += (s, e) => Events.View.GameDetailsPageLoaded?.Invoke(this, EventArgs.Empty);
        this.Unloaded += (s, e) => Events.View.GameDetailsPageUnloaded?.Invoke(this, EventArgs.Empty);

        //! XAML do NOT seem to accept nulls for transitions, so don't put the arg in the XAML, but instead set it in code
        this.SplitContentFrame.Navigate(typeof(GPUSettingsPage), null, new EntranceNavigationTransitionInfo());
        // Raised after Navigate so that CurrentSourcePageType already reports the settings page.
        Events.View.PageNavigated?.Invoke(this, new Events.PageArgs() { PageType = SplitContentFrame.CurrentSourcePageType });
    }

    protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
    {
        // SourcePageType is the navigation target, so LeavePage is raised only when going to a
        // different page type, not when moving to another GameDetailPage.
        if (e.SourcePageType != typeof(GameDetailPage))
            Events.View.LeavePage?.Invoke(this, new Events.PageArgs() { PageType = this.GetType() });

        base.OnNavigatingFrom(e);
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        // This page does not navigate back itself; handlers of a null selection do.
        Events.View.GameSelectionChanged?.Invoke(this, new Events.GameArgs() { Game = null });
    }
}
