using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System.Collections.ObjectModel;
 
#pragma warning disable IDE0055 // Fix formatting
 
namespace SnapdragonControl
{
    /// <summary>
    /// Information widget
    /// </summary>
    public sealed partial class SoftwareInfo : UserControl
    {
        /// <summary>
        /// Creating a new instance
        /// </summary>
        public SoftwareInfo()
        {
            // The XAML binds the repeater with x:Bind, which reads Source once when loaded. Adding
            // or removing items in that collection still updates the list, because
            // ObservableCollection raises change notifications.
            InitializeComponent();
        }
 
        /// <summary>
        /// The generic source
        /// </summary>
        public ObservableCollection<GenericInfo> Source
        {
            // When the host never sets Source, this returns the empty collection from the property
            // metadata.
            get => (ObservableCollection<GenericInfo>)GetValue(SourceProp);
            set => SetValue(SourceProp, value);
        }
 
        /// <summary>
        ///     Binding for the Source dependency property.
        /// </summary>
        private static readonly DependencyProperty SourceProp = DependencyProperty.Register("Source", typeof(ObservableCollection<GenericInfo>), typeof(SoftwareInfo), new PropertyMetadata(new ObservableCollection<GenericInfo>()));
    }
 
    /// <summary>
    /// Sorted out generic information item
    /// </summary>
    /// <param name="title">The title</param>
    /// <param name="content">The content</param>
    public class GenericInfo(string title, string content)
    {
        /// <summary>
        /// Gets the title
        /// </summary>
        public string Title { get; } = title;
 
        /// <summary>
        /// Gets the content
        /// </summary>
        public string Content { get; } = content;
    }
}
