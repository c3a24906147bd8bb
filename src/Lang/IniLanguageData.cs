/*
 * Loads UI text and updater settings from Config\Language.ini under the application base
 * directory. It picks the language section from the saved user setting or, on first run, from the
 * installed UI culture. A lazily created shared instance exposes the results as public fields.
 * setInstance records a new language in both the settings and the ini file, then rebuilds that
 * instance. The parsed data and its path are static, so every instance and the static helpers
 * share the same data, which each GetIniData call replaces.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;
using System.Globalization;
using Configuration;

namespace Lang
{
    public class IniLanguageData
    {
        /// <summary>
        /// Shared instance created by getInstance and replaced by setInstance. Objects obtained
        /// earlier keep their old strings.
        /// </summary>
        private static IniLanguageData instance;
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public IniLanguageData()
        {
            strColor = "255,164,1";
            nTimeout = 60;
            strLanguage = "";
            strUpdaterDongle = "";
            strUpdaterMouse = "";
            strUpdater4KDongle = "";
            strTitle = "";
            strTitleReceiver = "";
            strTitle4KReceiver = "";
            strTitleMouse = "";
            strTips = "";
            strGetFWVer = "";
            strUpdateMsg = "";
            strTheme = "";

            strPairBtn = "";
            strPairTips = "";
            strPairWait = "";
            strPairComplete = "";
            GetIniData();
        }
        public static string iniPath;
        /// <summary>
        /// Parsed ini content shared by all instances. IsExistLanguageSection and setInstance need
        /// it loaded by an earlier GetIniData.
        /// </summary>
        public static IniParser.Model.IniData myIniData;
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public bool SetIniPath(string folderName, string iniName)
        {
            // Only stores the path and reports whether the file exists. SetIniData writes to this
            // path, so call this first.
            iniPath = System.AppDomain.CurrentDomain.BaseDirectory + folderName + "\\" + iniName;
            if (File.Exists(iniPath))
            {
                return true;
            }
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public void SetIniData()
        {
            IniParser.FileIniDataParser ini = new IniParser.FileIniDataParser();
            ini.WriteFile(iniPath, myIniData);
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public bool IsFileExist(string fileName)
        {
            // Throws if the ModelBle folder does not exist. The match ignores the extension and is
            // exact and case-sensitive, e.g. "abc" matches abc.bin but not ABC.bin.
            DirectoryInfo TheFolder = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory + "ModelBle\\");

            foreach (FileInfo NextFile in TheFolder.GetFiles())
            {
                string strTempFileName = NextFile.Name.Substring(0, NextFile.Name.Length - NextFile.Extension.Length);
                Console.WriteLine(strTempFileName);
                if (strTempFileName == fileName)
                    return true;
            }
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public void GetIniData()
        {
            try
            {
                IniParser.FileIniDataParser ini = new IniParser.FileIniDataParser();
                // Lines starting with # are parsed as comments.
                ini.Parser.Configuration.CommentString = "#";

                string fileName = System.AppDomain.CurrentDomain.BaseDirectory + "Config\\Language.ini";
                myIniData = ini.ReadFile(fileName, Encoding.UTF8);
                // An empty saved language means first run, so the installed UI culture decides:
                // zh-CN gives CN, while zh-TW or en-US give EN. The choice is saved, so later
                // loads take the else branch.
                if (SettingsHolder.Settings.Lang == "")
                {
                    strLanguage = myIniData["App"]["Select"];
                    CultureInfo currentCulture = CultureInfo.CurrentCulture;
                    Console.WriteLine("CurrentCulture: " + currentCulture.Name);
                    Console.WriteLine("CurrentCulture Display Name: " + currentCulture.DisplayName);

                    CultureInfo ui = CultureInfo.InstalledUICulture;
                    Console.WriteLine("InstalledUICulture: " + ui.Name);
                    Console.WriteLine("InstalledUICulture Display Name: " + ui.DisplayName);

                    CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
                    foreach (var item in cultures)
                    {
                        Console.WriteLine(item.Name);
                    }
                    
                    if (ui.Name.ToUpperInvariant().Contains("CN"))
                    {
                        strLanguage = "CN";
                    }
                    else
                    {
                        strLanguage = "EN";
                    }
                    SettingsHolder.Settings.Lang = strLanguage;
                    SettingsHolder.Settings.Save();
                }
                else
                {
                    strLanguage = SettingsHolder.Settings.Lang;
                }
                // Parsed in base 10. A missing key gives 0, and non-numeric text throws
                // FormatException, which the catch rethrows.
                nTimeout = Convert.ToInt32(myIniData["App"]["Timeout"], 10);
                strColor = myIniData["App"]["Color"];
                strUpdaterDongle = myIniData["App"]["DongleUpdater"];
                strUpdaterMouse = myIniData["App"]["MouseUpdater"];
                strUpdater4KDongle = myIniData["App"]["4KDongleUpdater"];
                strTheme = myIniData["App"]["Theme"];

                // Per-language strings come from the section named by strLanguage, such as [CN] or
                // [EN].
                strTitle = myIniData[strLanguage]["Title"];
                strTitleReceiver = myIniData[strLanguage]["ReceiverTitle"];
                strTitle4KReceiver = myIniData[strLanguage]["4KReceiverTitle"];
                strTitleMouse = myIniData[strLanguage]["MouseTitle"];
                strTips = myIniData[strLanguage]["Tips"];
                strGetFWVer = myIniData[strLanguage]["GetFWVer"];
                strUpdateMsg = myIniData[strLanguage]["UpdateMsg"];

                strPairBtn = myIniData[strLanguage]["PairBtn"];
                strPairTips = myIniData[strLanguage]["PairTips"];
                strPairWait = myIniData[strLanguage]["PairStatusWait"];
                strPairComplete = myIniData[strLanguage]["PairStatusComplete"];
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public static IniLanguageData getInstance()
        {
            // The first call reads and parses the ini file, and later calls reuse the instance.
            if (instance == null)
            {
                instance = new IniLanguageData();
            }
            return instance;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public static IniLanguageData setInstance(string selectLanguage)
        {
            // With no instance yet, nothing is saved and null is returned. Otherwise the choice
            // goes to both the user setting and the ini Select key, and the file is rewritten as
            // UTF-16. The new instance then takes the saved language, because Lang is no longer
            // empty.
            if (instance != null)
            {
                myIniData["App"]["Select"] = selectLanguage;
                SettingsHolder.Settings.Lang = selectLanguage;
                SettingsHolder.Settings.Save();
                IniParser.FileIniDataParser ini = new IniParser.FileIniDataParser();

                string fileName = System.AppDomain.CurrentDomain.BaseDirectory + "Config\\Language.ini";
                ini.WriteFile(fileName, myIniData, Encoding.Unicode);
                instance = new IniLanguageData();
            }
            return instance;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public static bool IsExistLanguageSection(string lan)
        {
            bool bExistLanguageSection = false;
            // The App Language key holds comma-separated 1/0 flags in the order CN, EN, JP, KR.
            string strEnabledLanguages = myIniData["App"]["Language"];
            string[] strArray = null;
            int index = 0;

            // A missing or empty key is filled with all four flags enabled. It is written to the
            // main file and to the copy under the DefaultUIFolder subfolder, then reloaded through
            // the shared instance.
            if (string.IsNullOrEmpty(strEnabledLanguages))
            {
                myIniData["App"]["Language"] = "1,1,1,1";
                IniParser.FileIniDataParser ini = new IniParser.FileIniDataParser();
                string fileName = System.AppDomain.CurrentDomain.BaseDirectory + "Config\\Language.ini";
                ini.WriteFile(fileName, myIniData, Encoding.Unicode);

                string path = System.AppDomain.CurrentDomain.BaseDirectory + "Config\\" + myIniData["App"]["DefaultUIFolder"] + "\\Language.ini";
                ini.WriteFile(path, myIniData, Encoding.Unicode);
                getInstance().GetIniData();
                strEnabledLanguages = myIniData["App"]["Language"];
            }
            strArray = strEnabledLanguages.Split(',');
            // Any code other than the four listed keeps index 0, so it reads the CN flag.
            switch (lan)
            {
                case "CN":
                    index = 0;
                    break;
                case "EN":
                    index = 1;
                    break;
                case "JP":
                    index = 2;
                    break;
                case "KR":
                    index = 3;
                    break;
            }
            // Example: flags "1,0,1,1" with EN read index 1, which is "0", so the result is false.
            // A list with fewer entries than the index throws IndexOutOfRangeException, and only
            // the exact text 1 counts as enabled.
            if (strArray[index].Equals("1"))
                bExistLanguageSection = true;
            else
                bExistLanguageSection = false;
            return bExistLanguageSection;
        }
        /// <summary>
        /// Values from the App section, shared by every language.
        /// </summary>
        public string strColor;
        public int nTimeout;
        public string strLanguage;
        public string strUpdaterDongle;
        public string strUpdaterMouse;
        public string strUpdater4KDongle;

        /// <summary>
        /// Strings from the selected language section, which change only when GetIniData runs
        /// again.
        /// </summary>
        public string strTitle;
        public string strTitleReceiver;
        public string strTitle4KReceiver;
        public string strTitleMouse;
        public string strTips;
        public string strGetFWVer;
        public string strUpdateMsg; 
        public string strTheme;

        public string strPairBtn;
        public string strPairTips;
        public string strPairWait;
        public string strPairComplete;
    }
}
