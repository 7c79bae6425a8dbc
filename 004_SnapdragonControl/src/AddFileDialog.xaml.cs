/*
 * Shows a dialog where the user picks an app from a list or browses for any file, and on
 * confirmation builds a GameCover that the caller reads from Game after the dialog hides. The
 * dialog never edits the list itself. Filter edits, refresh clicks, browsed files, deletions and
 * the hide-system checkbox are raised as events on View. The answer comes back through
 * View.LibraryListSelectionChange, which SelectItem uses to select an entry and show the warning
 * box; that subscription lives from the constructor until Closed.
 */
using EvviZa;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SnapdragonControl.Events;
using System;
using WinRT.Interop;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.Media.Audio;


// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace SnapdragonControl
{
    public sealed partial class AddFileDialog : ContentDialog
    {
        /// <summary>
        /// Set only by AddToLibrary, and stays null when the dialog is cancelled or no entry was
        /// selected, so the caller can tell the outcomes apart.
        /// </summary>
        public GameCover Game;

        /// <summary>
        /// One-shot switch: when false, the next FilterChanged skips raising the filter event and
        /// then resets it to true.
        /// </summary>
        bool SendFilterChangedEvent = true;

        public AddFileDialog()
        {
            InitializeComponent();

            this.Filter.Text = Models.Manager.PackageModel.SearchString;

            Loaded += (object o, RoutedEventArgs e) =>
            {
                // Adjust margin for RefreshButton
                var transform = FileButton.TransformToVisual(HideSystemCheckbox).TransformPoint(new Windows.Foundation.Point(0, 0));
                // Halving the space left between the two points, after both button widths, places
                // RefreshButton centred in the gap; an offset of 300 with widths 100 and 40 gives
                // a left margin of (300 - 100 - 40) / 2 = 80.
                double distance = (Math.Sqrt(transform.X * transform.X + transform.Y * transform.Y) - FileButton.ActualWidth - RefreshButton.ActualWidth) / 2;                
                RefreshButton.Margin = new Thickness(distance, 0, 0, 0);

                // With no apps in the model, the hide-system checkbox is replaced by a message.
                if (Models.Manager.PackageModel.IsAppListEmpty())
                {
                    HideSystemCheckbox.Visibility = Visibility.Collapsed;
                    NoAppTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    HideSystemCheckbox.Visibility = Visibility.Visible;
                    NoAppTextBlock.Visibility = Visibility.Collapsed;
                }
            };

            // Detaching here stops the View event from calling SelectItem on a dialog that is no
            // longer shown.
            Closed += (ContentDialog o, ContentDialogClosedEventArgs e) =>
            {
                View.LibraryListSelectionChange -= SelectItem;
            };

            View.LibraryListSelectionChange += SelectItem;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            View.AddGameCheckboxChanged?.Invoke(this, new AddGameCheckboxChangedArgs() { Enabled = true });

        }
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            View.AddGameCheckboxChanged?.Invoke(this, new AddGameCheckboxChangedArgs() { Enabled = false });

        }

        private void FilterChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            if (SendFilterChangedEvent)
            {
                // The current selection may no longer match, so adding stays disabled until
                // ListView_SelectionChanged sees a new selection.
                this.AddToLibraryButton.IsEnabled = false;
                View.AddGameFilterChanged?.Invoke(this, new AddGameFilterChangedArgs() { Filter = sender.Text });
            }
            SendFilterChangedEvent = true;
        }
        private void FileButton_Click(object sender, RoutedEventArgs e)
        {
            ShowFilePicker();
        }

        private void Button_Refresh(object sender, RoutedEventArgs e)
        {
            // Disabled for the same reason as in FilterChanged, since the list is rebuilt.
            this.AddToLibraryButton.IsEnabled = false;
            View.RefreshLibraryClicked?.Invoke(this, EventArgs.Empty);
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.AddToLibraryButton.IsEnabled = AppListView.SelectedItems.Count > 0;
        }

        private void AddToLibrary(object sender, RoutedEventArgs e)
        {
            // Only the first selected item is used; ChooseExe picks the creation method,
            // AddNew_ChooseExe for browsed files and AddNew_SearchGame for listed apps.
            if (AppListView.SelectedItems.Count > 0)
            {
                ViewAppInfo info = AppListView.SelectedItems[0] as ViewAppInfo;
                if (info != null)
                {
                    GameCover.CreationMethod creationMethod = info.ChooseExe ? GameCover.CreationMethod.AddNew_ChooseExe : GameCover.CreationMethod.AddNew_SearchGame;
                    Game = new GameCover(info.Name, info.Location, info.IsPackagedApp, creationMethod, true);
                    Hide();
                }
                else
                {   // this should not happen
                    Logger.Get.Warning($"No game selected in AddFileDialog, object is {sender?.GetType().ToString()}");
                }
            }
            // Reached in every case, so the dialog closes even when Game was not set.
            Hide();
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private async void ShowFilePicker()
        {
            Windows.Storage.Pickers.FileOpenPicker openPicker = new();
            // Workaround for WinUI3
            // https://learn.microsoft.com/en-us/windows/apps/develop/ui-input/file-pickers?tabs=csharp-winui3
            InitializeWithWindow.Initialize(openPicker, Globals.hWnd);
            // The "*" filter lets any file type be picked.
            openPicker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.Desktop;
            openPicker.FileTypeFilter.Add("*");

            // A cancelled picker returns null and nothing is added.
            var selectedFile = await openPicker.PickSingleFileAsync();

            if (selectedFile != null)
            {
                // The filter is emptied without raising a filter search by clearing
                // SendFilterChangedEvent first; this is done only when there is text to clear.
                if (!string.IsNullOrEmpty(this.Filter.Text))
                {   
                    SendFilterChangedEvent = false;
                    this.Filter.Text = "";
                }

                // ChooseExe = true marks the entry as browsed, which later enables its delete
                // button and the AddNew_ChooseExe creation method.
                View.AddAppToLibraryList?.Invoke(this, new LibraryAppArgs() { Location = selectedFile.Path, Name = selectedFile.DisplayName, ChooseExe = true });
            }
        }

        private void DeleteIconButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // The row's ViewAppInfo reaches the button through its DataContext.
            var item = button.DataContext as ViewAppInfo;
            if (item != null)
                View.RemoveAppFromLibraryList?.Invoke(this, new LibraryAppArgs() { Location = item.Location, Name = item.Name, ChooseExe = item.ChooseExe});
        }

        /// <summary>
        /// Shows the warning box unless the change was a new insert, and for any index other than
        /// -1 selects and scrolls to that entry; -1 leaves the selection as it is.
        /// </summary>
        private void SelectItem(object o, LibraryAppSelectionChangeArgs e)
        {
            WarningText.Text = e.WarningText;
            ShowOrHideWarningBox(!e.NewInsert);

            if (e.SelectedItemIndex != -1)
            {
                AppListView.SelectedIndex = e.SelectedItemIndex;
                AppListView.ScrollIntoView(AppListView.Items[e.SelectedItemIndex]);
            }
        }

        private void ListViewItem_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            var item = sender as ListViewItem;

            // The first Button found depth-first in the row's visual tree is treated as its delete
            // button.
            var deleteBtn = FindVisualChild<Button>(item);

            ViewAppInfo appInfo = deleteBtn.DataContext as ViewAppInfo;

            // Only browsed entries ever show the delete button.
            if (deleteBtn != null && appInfo != null && appInfo.ChooseExe)
            {
                deleteBtn.Visibility = Visibility.Visible;
            }
        }

        private void ListViewItem_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            var item = sender as ListViewItem;

            var deleteBtn = FindVisualChild<Button>(item);

            ViewAppInfo appInfo = deleteBtn.DataContext as ViewAppInfo;

            if (deleteBtn != null && appInfo != null && appInfo.ChooseExe)
            {
                deleteBtn.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Depth-first search that tests each child before descending into it, returning the first
        /// match or null when the subtree has none.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            int childCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T)
                {
                    return (T)child;
                }

                var result = FindVisualChild<T>(child);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        private void AppListView_ContainerContentChange(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            // Phase 0 on a container not in the recycle queue means it is being bound to a new
            // item, the point at which hover handlers are attached.
            if (args.Phase == 0 && !args.InRecycleQueue)
            {
                // Get the ListViewItem container
                ListViewItem itemContainer = args.ItemContainer as ListViewItem;
                var viewApp = args.Item as ViewAppInfo;

                // Rows for listed apps get no hover handlers, so their delete button is never
                // shown.
                if (itemContainer != null && viewApp != null && viewApp.ChooseExe)
                {
                    // Attach to the PointerEntered event, once even on a reused container
                    itemContainer.PointerEntered -= ListViewItem_PointerEntered;
                    itemContainer.PointerExited -= ListViewItem_PointerExited;
                    itemContainer.PointerEntered += ListViewItem_PointerEntered;
                    itemContainer.PointerExited += ListViewItem_PointerExited;
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the box; the warning text stays until the next SelectItem.
            ShowOrHideWarningBox(false);
        }

        private void ShowOrHideWarningBox(bool show)
        {
            // Box height plus top and bottom margin, so a height of 60 with margins of 8 and 8
            // gives 76.
            double warningBoxHeight = WarningBox.Height + WarningBox.Margin.Bottom + WarningBox.Margin.Top;
            // Checking the current visibility keeps repeated calls from shrinking or growing the
            // list twice.
            if (show && WarningBox.Visibility == Visibility.Collapsed)
            {
                // The list gives up exactly the space the box takes, keeping the dialog's overall
                // height unchanged.
                AppListView.Height -= warningBoxHeight;
                WarningBox.Visibility = Visibility.Visible;
                AppListView.UpdateLayout();
            }
            else if (!show && WarningBox.Visibility == Visibility.Visible)
            {
                AppListView.Height += warningBoxHeight;
                WarningBox.Visibility = Visibility.Collapsed;
                AppListView.UpdateLayout();
            }
        }
    }
}
