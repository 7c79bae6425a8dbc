/*
 * Builds an app entry from a deployment Package by copying its name, install path, logo and family
 * name.
 */
using System;

using Windows.ApplicationModel;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.Popups;

using Windows.Management.Deployment;

namespace SnapdragonControl
{
    public class PackagedApp : BaseApp
    {
        public Uri Logo;
        public string FamilyName;

        public PackagedApp(Package pkg, string displayName = "")
        {
            // The default empty displayName falls back to the package's own DisplayName, and any
            // other value overrides it.
            Name = displayName != "" ? displayName : pkg.DisplayName;
            Location = pkg.EffectivePath;
            Logo = pkg.Logo;
            FamilyName = pkg.Id.FamilyName;
        }
    }
}
