// Stand-in for Netpower.AppBase, which NuGet does not serve here: the DataDir that PreferencesUtils reads.
using System;
using System.IO;

namespace Netpower.AppBase
{
    public class AppManager
    {
        public static AppManager Current { get; } = new AppManager();

        public DataManager DataManager { get; } = new DataManager();
    }

    public class DataManager
    {
        public string DataDir => Directory.CreateDirectory(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DJDesk")).FullName;
    }
}
