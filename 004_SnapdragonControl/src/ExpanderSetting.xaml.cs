/*
 * Holds three plain string auto-properties; they are not dependency properties and raise no change
 * notification, so values set after loading notify nothing.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace SnapdragonControl
{
	public sealed partial class ExpanderSetting : UserControl
	{
		public string Title { get; set; }
		public string RightContent { get; set; }
		public string ExpanderContent { get; set; }

		public ExpanderSetting()
		{
			this.InitializeComponent();
		}
	}
}
