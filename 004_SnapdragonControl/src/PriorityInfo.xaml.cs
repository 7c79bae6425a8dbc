/*
 * Implements a user control that holds a title and a collection of SystemInfo items and toggles a
 * details section open or closed. Title and Source are dependency properties, so XAML can set or
 * bind them. Each click swaps which of two grids is visible. It then raises the static
 * Events.View.ShowOrHideSystemInfoDetails event with this control's Name and whether details
 * should now show.
 */
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SnapdragonControl;
public sealed partial class PriorityInfo : UserControl
{
	/* Client Properties */

	static readonly DependencyProperty TitleProp = DependencyProperty.Register("Title", typeof(string), typeof(PriorityInfo), new PropertyMetadata(""));
	static readonly DependencyProperty SourceProp = DependencyProperty.Register("Source", typeof(ObservableCollection<SystemInfo>), typeof(PriorityInfo), new PropertyMetadata(new ObservableCollection<SystemInfo>()));

    public string Title
    {
        get => (string)GetValue(TitleProp);
        set => SetValue(TitleProp, value); 
    }

	public ObservableCollection<SystemInfo> Source
    {
        get => (ObservableCollection<SystemInfo>)GetValue(SourceProp);
        set => SetValue(SourceProp, value); 
    }

    public PriorityInfo()
	{
		this.InitializeComponent();
	}

	private void DetailInfoButton_Click(object sender, RoutedEventArgs e)
	{
        var args = new SnapdragonControl.Events.ShowOrHideSystemInfoDetailsArgs
        {
            // Our dispatch view should use this name and disptach the appropriate handler
            Name = this.Name,
        };

        // A visible ViewDetailsGrid means details are currently closed, so this click opens them:
        // it reveals CloseDetailGrid and sends Show = true. Otherwise it does the reverse.
        if (ViewDetailsGrid.Visibility == Visibility.Visible)
		{
            ViewDetailsGrid.Visibility = Visibility.Collapsed;
            CloseDetailGrid.Visibility = Visibility.Visible;

			args.Show = true;
        }
		else
		{
            ViewDetailsGrid.Visibility = Visibility.Visible;
            CloseDetailGrid.Visibility = Visibility.Collapsed;

            args.Show = false;
        }

        // The grids are swapped even when no handler is attached, because the null-conditional
        // call then simply skips raising the event.
        Events.View.ShowOrHideSystemInfoDetails?.Invoke(this, args);
    }
}
