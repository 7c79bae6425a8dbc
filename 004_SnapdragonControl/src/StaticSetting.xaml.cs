/*
 * Implements a user control that shows a setting's title and current value.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace SnapdragonControl;
public sealed partial class StaticSetting : UserControl
{
    /* Client Properties */

    public string Title { get; set; }
    /// <summary>
    /// Title and Current are plain auto-properties rather than dependency properties. Changing them
    /// after load does not notify bindings.
    /// </summary>
    public string Current { get; set; }

    public StaticSetting()
    {
        this.InitializeComponent();
    }
}
