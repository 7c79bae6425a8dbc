/*
 * Turns the library page's clicks, menu choices and search typing into View events, and answers
 * Controller events by opening the add-game dialog, selecting a cover or re-reading which sections
 * show. The Controller handlers are attached on Loaded and detached on Unloaded, so every += has a
 * matching -=. A page that left the visual tree therefore gets no Controller callbacks, and a
 * reloaded page is not subscribed twice. The favourite and library folding flags live in
 * GameModel. The header clicks hand flipped values to the model, and ShowSections reads the flags
 * back whenever the section events fire.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SnapdragonControl.Events;

namespace SnapdragonControl
{
    /// <summary>
    /// The game library: the favourites and the library's covers (the first is the add-game
    /// cover), with search, filter and sort. A cover opens the game's settings; its context menu
    /// launches it, marks it as a favourite or removes it.
    /// </summary>
    public sealed partial class GamesPage : Page
    {
        public GamesPage()
        {
            InitializeComponent();
            // Published through Globals as soon as the page is built, before Loaded runs.
            Globals.gamesPage = this;

            // Controller is reached through its type, so handlers left attached would keep this
            // page reachable and keep calling it after it unloads.
            Loaded += delegate
            {
                Controller.ShowAddGameDialog += OnShowAddGameDialog;
                Controller.SelectGameInLibrary += OnSelectGameInLibrary;
                Controller.FavoritesGameCoverUpdated += OnSectionsChanged;
                Controller.ShowFavorites += OnSectionsChanged;
                Controller.ShowGamesApps += OnSectionsChanged;
                // Applies the current flags once on load, since section events raised while the
                // page was unloaded reached no handler here.
                ShowSections();
            };
            Unloaded += delegate
            {
                Controller.ShowAddGameDialog -= OnShowAddGameDialog;
                Controller.SelectGameInLibrary -= OnSelectGameInLibrary;
                Controller.FavoritesGameCoverUpdated -= OnSectionsChanged;
                Controller.ShowFavorites -= OnSectionsChanged;
                Controller.ShowGamesApps -= OnSectionsChanged;
            };
        }

        private static GameModel GameModel => Models.Manager.GameModel;

        /// <summary>
        /// Queued on the page's dispatcher so the grids are touched on the UI thread, whichever
        /// thread raised the event.
        /// </summary>
        private void OnSectionsChanged(object sender, EventArgs e) => DispatcherQueue.TryEnqueue(ShowSections);

        /// <summary>
        /// The favourites show when there are any and the user has not folded them; the library
        /// shows unless folded.
        /// </summary>
        private void ShowSections()
        {
            // Example: favourites enabled but with zero entries gives Collapsed, so an empty
            // favourites section never shows.
            FavoritesGrid.Visibility = GameModel.ShowFavEnabled && GameModel.Favorites.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            LibraryGrid.Visibility = GameModel.ShowGamesAppsEnabled ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void OnShowAddGameDialog(object sender, EventArgs e)
        {
            // The dialog needs the page's XamlRoot to be shown over this window.
            var dialog = new AddFileDialog { XamlRoot = XamlRoot };
            await dialog.ShowAsync();
            // A null Game after the dialog closes means nothing was picked, and no GameAdded is
            // raised.
            if (dialog.Game != null)
            {
                View.GameAdded?.Invoke(this, new GameArgs { Game = dialog.Game, ShowGame = true });
            }
        }

        /// <summary>
        /// Selects the cover at that place of the library and opens it.
        /// </summary>
        private void OnSelectGameInLibrary(object sender, SelectGameArgs e)
        {
            // Indexes below zero or past the end, such as one from a library that has since
            // shrunk, are ignored.
            if (e.Index < 0 || e.Index >= GameModel.Library.Count)
            {
                return;
            }
            LibraryGrid.SelectedIndex = e.Index;
            LibraryGrid.ScrollIntoView(GameModel.Library[e.Index]);
            // The add-game cover is selected and scrolled to, but it opens no settings page.
            if (!GameModel.Library[e.Index].IsAddButton())
            {
                View.GameSelectionChanged?.Invoke(this, new GameArgs { Game = GameModel.Library[e.Index], ShowGame = true });
            }
        }

        private void Cover_ItemClick(object sender, ItemClickEventArgs e)
        {
            // An item that is not a GameCover is passed on as a null Game.
            View.GameSelectionChanged?.Invoke(this, new GameArgs { Game = e.ClickedItem as GameCover, ShowGame = true });
        }

        /// <summary>
        /// The cover whose context menu was used; null for the add-game cover.
        /// </summary>
        private static GameCover MenuCover(object sender) =>
            (sender as FrameworkElement)?.DataContext is GameCover cover && !cover.IsAddButton() ? cover : null;

        private void Launch_Click(object sender, RoutedEventArgs e)
        {
            if (MenuCover(sender) is GameCover cover)
            {
                // Launching works on the selected game, so the cover is selected first.
                View.GameSelectionChanged?.Invoke(this, new GameArgs { Game = cover, ShowGame = true });
                View.LaunchClicked?.Invoke(this, EventArgs.Empty);
            }
        }

        private void AddFavorite_Click(object sender, RoutedEventArgs e)
        {
            // IsFavoriteVisible doubles as the favourite state, so adding an existing favourite or
            // removing a non-favourite raises nothing.
            if (MenuCover(sender) is GameCover cover && cover.IsFavoriteVisible != Visibility.Visible)
            {
                View.FavoriteAdded?.Invoke(this, new GameArgs { Game = cover });
            }
        }

        private void RemoveFavorite_Click(object sender, RoutedEventArgs e)
        {
            if (MenuCover(sender) is GameCover cover && cover.IsFavoriteVisible == Visibility.Visible)
            {
                View.FavoriteRemoved?.Invoke(this, new GameArgs { Game = cover });
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (MenuCover(sender) is GameCover cover)
            {
                View.GameRemoved?.Invoke(this, new GameArgs { Game = cover });
            }
        }

        private void LibrarySearch_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            // Only typing counts; text set by code or by choosing a suggestion raises no search
            // event.
            if (args.Reason == AutoSuggestionBoxTextChangeReason.UserInput)
            {
                View.GameLibrarySearchChanged?.Invoke(this, new AddGameFilterChangedArgs { Filter = sender.Text });
            }
        }

        private void LibraryFilter_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag must name a GameLibraryFilterChanges member; a missing or
            // unparsable tag is ignored.
            if (sender is MenuFlyoutItem { Tag: string tag } && Enum.TryParse(tag, out GameLibraryFilterChanges filter))
            {
                View.GameLibraryFilterChanged?.Invoke(this, new GameLibraryFilterChangedArgs { Filters = filter });
            }
        }

        private void GameDetailsSearch_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            if (args.Reason == AutoSuggestionBoxTextChangeReason.UserInput)
            {
                View.GameDetailsSearchChanged?.Invoke(this, new AddGameFilterChangedArgs { Filter = sender.Text });
            }
        }

        private void GameDetailsSearch_SuggestionChosen(AutoSuggestBox sender, AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            // Picking a suggested cover opens that game, the same as clicking its cover.
            if (args.SelectedItem is GameCover cover)
            {
                View.GameSelectionChanged?.Invoke(this, new GameArgs { Game = cover, ShowGame = true });
            }
        }

        private void FavoritesHeader_Click(object sender, RoutedEventArgs e)
        {
            // Only the model's flag is flipped here; the grids change when ShowSections runs
            // again.
            GameModel.ShowFavorites(!GameModel.ShowFavEnabled);
        }

        private void LibraryHeader_Click(object sender, RoutedEventArgs e)
        {
            GameModel.ShowGamesApps(!GameModel.ShowGamesAppsEnabled);
        }
    }
}
