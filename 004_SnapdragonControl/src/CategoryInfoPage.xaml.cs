/*
 * Shows or collapses the graphics-API panels and expanders once system info arrives, and routes
 * show/hide requests to detail expanders by panel name. The constructor subscribes to
 * InitializeSystemInfo, raises the page-loaded event and registers panel-name-to-expander pairs.
 * ShowWidgets applies the visibility flags a single time and then unsubscribes.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System;
using Windows.UI;

namespace SnapdragonControl
{
    public sealed partial class CategoryInfoPage : Page
    {
        // This bool decides if you show (true) hide (false) the panel
        public Dictionary<bool, Visibility> Shown = new Dictionary<bool, Visibility>
        {
            { true, Visibility.Visible },
            { false, Visibility.Collapsed }
        };

        /// <summary>
        /// Keyed by each panel's Name, so the names must be unique, or Add throws in the
        /// constructor.
        /// </summary>
        private Dictionary<string, DetailInfo> PriorityDetailMap = new Dictionary<string, DetailInfo>();

        public CategoryInfoPage()
        {
            this.InitializeComponent();

            // The handler is attached before the loaded event is raised, so a listener that raises
            // InitializeSystemInfo synchronously in response still reaches ShowWidgets.
            Events.Controller.InitializeSystemInfo += ShowWidgets;

            Events.View.CategoryInfoPageLoaded?.Invoke(this, EventArgs.Empty);

            this.PriorityDetailMap.Add(GeneralPanel.Name, GeneralExpander);
            this.PriorityDetailMap.Add(Dx12Panel.Name, Dx12Expander);
            this.PriorityDetailMap.Add(Dx11Panel.Name, Dx11Expander);
            this.PriorityDetailMap.Add(VkPanel.Name, VkExpander);
            this.PriorityDetailMap.Add(ClPanel.Name, ClExpander);
        }

        private void ShowWidgets(object o, Events.InitializeSystemInfoArgs e)
        {
            // Detaching on the first call means later InitializeSystemInfo events leave visibility
            // unchanged.
            Events.Controller.InitializeSystemInfo -= ShowWidgets;

            Dx11Panel.Visibility = Shown[e.ShowDx11Panel];
            Dx12Panel.Visibility = Shown[e.ShowDx12Panel];
            VkPanel.Visibility = Shown[e.ShowVkPanel];
            ClPanel.Visibility = Shown[e.ShowClPanel];

            Dx11Expander.Visibility = Shown[e.ShowDx11Expander];
            Dx12Expander.Visibility = Shown[e.ShowDx12Expander];
            VkExpander.Visibility = Shown[e.ShowVkExpander];
            ClExpander.Visibility = Shown[e.ShowClExpander];

            Dx12Expander.UriListItems.Clear();
        }

        public void ShowOrHideDetailInfo(Events.ShowOrHideSystemInfoDetailsArgs e)
        {
            // Names without a registered expander are ignored.
            if (this.PriorityDetailMap.TryGetValue(e.Name, out DetailInfo detail))
            {
                detail.Show(e.Show);
            }
        }

    }
}
