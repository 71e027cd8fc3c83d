/*
 * Exposes one shared preferences object, built with Config.Net from other.ini in the application
 * data directory on first access to Instance; callers read or set its properties, such as
 * UseOffer.
 */
using Config.Net;


namespace DJDesk.CommonLib.Utils
{
    public class PreferencesUtils
    {
        #region Singleton

        private static PreferencesUtils _instance;
        public static PreferencesUtils Instance => _instance ?? (_instance = new PreferencesUtils());


        private PreferencesUtils()
        {
            // Config.Net maps each IPreferences property to a key in that INI file.
            Preferences = new ConfigurationBuilder<IPreferences>()
                .UseIniFile(_iniFile)
                .Build();
        }

        #endregion


        public IPreferences Preferences { get; private set; }

        /// <summary>
        /// 获取文件
        /// </summary>
        private static string _iniFile =
              System.IO.Path.Combine(Netpower.AppBase.AppManager.Current.DataManager.DataDir, "other.ini");

    }
    public interface IPreferences
    {

        /// <summary>
        /// true表示启用会员单
        /// </summary>
        bool UseOffer { get; set; }



    }

}
