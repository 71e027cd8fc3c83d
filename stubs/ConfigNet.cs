// Stand-in for Config.Net, which NuGet does not serve here: the members PreferencesUtils calls.
// Build's T has its properties as Key=Value lines of the INI file, read on each get, written on each set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Config.Net
{
    public class ConfigurationBuilder<T> where T : class
    {
        private string iniFile;

        public ConfigurationBuilder<T> UseIniFile(string path)
        {
            iniFile = path;
            return this;
        }

        public T Build()
        {
            var instance = DispatchProxy.Create<T, IniFileProxy>();
            ((IniFileProxy)(object)instance).IniFile = iniFile;
            return instance;
        }
    }

    public class IniFileProxy : DispatchProxy
    {
        internal string IniFile;

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // get_Key or set_Key
            var key = targetMethod.Name.Substring(4) + "=";
            var lines = File.Exists(IniFile) ? File.ReadAllLines(IniFile).ToList() : new List<string>();
            var index = lines.FindIndex(line => line.StartsWith(key));
            var type = targetMethod.ReturnType;
            if (args.Length == 0)
            {
                return index >= 0 ? Convert.ChangeType(lines[index].Substring(key.Length), type, CultureInfo.InvariantCulture)
                    : type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            lines.RemoveAll(line => line.StartsWith(key));
            lines.Add(key + Convert.ToString(args[0], CultureInfo.InvariantCulture));
            File.WriteAllLines(IniFile, lines);
            return null;
        }
    }
}
