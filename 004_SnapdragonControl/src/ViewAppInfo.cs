/*
 * Carries the display data for one app: its name, location, two flags and a thumbnail.
 */
using Microsoft.UI.Xaml;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using Microsoft.Windows.ApplicationModel.DynamicDependency;

namespace SnapdragonControl
{
    public class ViewAppInfo
    {
        public string Name;
        public string Location;

        public bool ChooseExe;
        public bool IsPackagedApp;

        /// <summary>
        /// Each instance starts with its own empty BitmapImage, so the thumbnail is never null.
        /// </summary>
        public Microsoft.UI.Xaml.Media.Imaging.BitmapImage ThumbnailIcon = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage();
    }
}
