/*
 * Holds the name and location shared by app entries; both stay null, since the empty constructor
 * sets neither.
 */
using Windows.ApplicationModel;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.Popups;

using Windows.Management.Deployment;
using SnapdragonControlUtilities;

namespace SnapdragonControl
{
    public class BaseApp
    {
        public string Name;
        public string Location;

        public BaseApp()
        {
        }
    }
}
