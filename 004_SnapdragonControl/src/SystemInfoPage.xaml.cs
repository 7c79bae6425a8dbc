using System;
using System.Linq;
using Microsoft.UI.Xaml.Controls;

namespace SnapdragonControl
{
    /// <summary>
    /// The system info, one tab per category the core reports (such as CPU and GPU), each shown by
    /// a CategoryInfoPage.
    /// </summary>
    public sealed partial class SystemInfoPage : Page
    {
        public SystemInfoPage()
        {
            InitializeComponent();

            Loaded += delegate
            {
                Events.Controller.SystemInfoInitComplete += OnSystemInfoInitComplete;
                Events.View.ShowOrHideSystemInfoDetails += OnShowOrHideSystemInfoDetails;
                ShowCategories();
            };
            Unloaded += delegate
            {
                Events.Controller.SystemInfoInitComplete -= OnSystemInfoInitComplete;
                Events.View.ShowOrHideSystemInfoDetails -= OnShowOrHideSystemInfoDetails;
            };
        }

        private void OnSystemInfoInitComplete(object sender, EventArgs e) => DispatcherQueue.TryEnqueue(ShowCategories);

        /// <summary>
        /// A system info panel's details button shows or hides the details under that panel.
        /// </summary>
        private void OnShowOrHideSystemInfoDetails(object sender, Events.ShowOrHideSystemInfoDetailsArgs e)
        {
            (ContentFrame.Content as CategoryInfoPage)?.ShowOrHideDetailInfo(e);
        }

        /// <summary>
        /// One tab per category; the first is selected, which shows it.
        /// </summary>
        private void ShowCategories()
        {
            CategoryNavigationView.MenuItems.Clear();
            foreach (var category in Models.Manager.SystemInfoModel.Categories)
            {
                CategoryNavigationView.MenuItems.Add(new NavigationViewItem
                {
                    Content = category,
                    Tag = new PageWrapper { Class = typeof(CategoryInfoPage).FullName, Title = category },
                });
            }
            CategoryNavigationView.SelectedItem = CategoryNavigationView.MenuItems.FirstOrDefault();
        }

        /// <summary>
        /// FrameNavigated comes first: it makes the system info model select the category that the
        /// new CategoryInfoPage then shows.
        /// </summary>
        private void NavigationView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs e)
        {
            if (e.SelectedItem is NavigationViewItem item)
            {
                var pageWrapper = PageWrapper.ToPageWrapper(item.Tag);
                Events.View.FrameNavigated?.Invoke(this, new Events.NavigateArgs { Class = pageWrapper.Class, Content = pageWrapper.Title });
                ContentFrame.Navigate(Type.GetType(pageWrapper.Class), null, e.RecommendedNavigationTransitionInfo);
            }
        }
    }
}
