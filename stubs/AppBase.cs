// Stand-in for Netpower.AppBase, which NuGet does not serve here: only AppManager.Current.DataManager.DataDir,
// a DJDesk folder under the user's application data folder, made when it is missing.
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
