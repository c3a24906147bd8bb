/*
 * The static constructor creates one TestSetting, and a public static field shares it for language
 * lookups and saves.
 */
using System.Runtime.CompilerServices;

namespace Configuration
{
    internal class SettingsHolder
    { 
        public static DriverCore.TestSetting Settings;
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        static SettingsHolder()
        {
            Settings = new DriverCore.TestSetting();
        }
    }
}
