/*
 * Sets UseOffer through PreferencesUtils and reads it back through a fresh Config.Net builder on
 * other.ini. Both true and false are tried, so a value left from before cannot pass.
 */
using Config.Net;
using DJDesk.CommonLib.Utils;
using System;
using System.IO;
using Xunit;

namespace DJDesk.Tests
{
    public class PreferencesTests
    {
        [Fact]
        public void UseOfferIsKeptInOtherIni()
        {
            // The app's data folder goes to a temporary folder, never the user's own.
            var home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // On Linux, .NET takes the ApplicationData folder from XDG_CONFIG_HOME, so the app's
            // data folder becomes home/DJDesk.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            var ini = Path.Combine(home, "DJDesk", "other.ini");
            foreach (var value in new[] { true, false })
            {
                PreferencesUtils.Instance.Preferences.UseOffer = value;
                Assert.Equal(value, new ConfigurationBuilder<IPreferences>().UseIniFile(ini).Build().UseOffer);
            }
        }
    }
}
