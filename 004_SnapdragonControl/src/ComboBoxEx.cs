using Microsoft.UI.Xaml.Controls;

namespace SnapdragonControl
{
    /// <summary>
    /// A ComboBox that keeps the width it had after its first layout.
    /// </summary>
    public class ComboBoxEx : ComboBox
    {
        public double CachedWidth { get; set; }
    }
}
