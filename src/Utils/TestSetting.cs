/*
 * Per-user application setting that holds a language culture name under the key "Lang". Its
 * default is an empty string, and ApplicationSettingsBase persists it.
 */
using System.Configuration;

namespace Utils
{
    public class TestSetting : ApplicationSettingsBase
    {
        /// <summary>
        /// 表示语言文化名称。
        /// </summary>   
        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string Lang
        {
            //读取语言设置值
            get
            {
                return ((string)(this["Lang"]));
            }
            //修改语言设置值。
            set
            {
                this["Lang"] = value;
            }
        }
    }
}
