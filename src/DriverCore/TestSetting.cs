/*
 * Stores the user-scoped language choice through the .NET settings system. The empty default means
 * no language has been chosen yet, and Save persists changes for the current user.
 */
using System.Configuration;
using System.Runtime.CompilerServices;

namespace DriverCore
{
    public class TestSetting : ApplicationSettingsBase
    {
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Lang
        {
            [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
            get
            {
                return (string)this["Lang"];
            }
            [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
            set
            {
                this["Lang"] = value;
            }
        }
    }
}
