/*
 * Keeps INI configuration in static state: iniPath names the file, and myIniData holds the parsed
 * data that all instances share. GetIniData and GetIniData2 read the file as UTF-8 into myIniData
 * with different comment prefixes, and GetIniData2 also copies the Title key of the named section
 * into strTitle. SetIniData, WriteData and setInstance write myIniData back to iniPath, so iniPath
 * must be set before any of them runs. getInstance creates a single instance on first use. Read
 * errors are shown in a message box.
 */
using IniParser.Model;
using IniParser;
using System;
using System.Text;
using System.Windows.Forms;

namespace Utils
{
    public class ConfigData
    {
        public static string iniPath;
        public string strLanguage;
        public string strTitle;

        public static IniData myIniData;

        private static ConfigData instance;

        public ConfigData()
        {
            this.strLanguage = "";
            this.strTitle = "";
        }

        public void SetIniData()
        {
            FileIniDataParser fileIniDataParser = new FileIniDataParser();
            fileIniDataParser.WriteFile(ConfigData.iniPath, myIniData, null);
        }

        public static void GetIniData(string strClassName)
        {
            try
            {
                FileIniDataParser fileIniDataParser = new FileIniDataParser();
                fileIniDataParser.Parser.Configuration.CommentString = ";";
                // A null iniPath is passed as an empty string. If the read fails, myIniData keeps
                // its previous value.
                myIniData = fileIniDataParser.ReadFile(ConfigData.iniPath ?? "", Encoding.UTF8);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void GetIniData2(string strClassName)
        {
            try
            {
                FileIniDataParser fileIniDataParser = new FileIniDataParser();
                fileIniDataParser.Parser.Configuration.CommentString = "#";
                myIniData = fileIniDataParser.ReadFile(ConfigData.iniPath ?? "", Encoding.UTF8);
                // Example: strClassName "Main" reads the Title key from the [Main] section.
                this.strTitle = myIniData[strClassName]["Title"];
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static ConfigData getInstance()
        {
            if (ConfigData.instance == null)
            {
                ConfigData.instance = new ConfigData();
            }
            return ConfigData.instance;
        }

        public static ConfigData setInstance(string selectLanguage)
        {
            // When no instance exists yet, nothing is written and null is returned.
            if (ConfigData.instance != null)
            {
                FileIniDataParser fileIniDataParser = new FileIniDataParser();
                
                fileIniDataParser.WriteFile(ConfigData.iniPath, myIniData, Encoding.UTF8);


                // The new instance starts with empty strLanguage and strTitle, so any title read
                // earlier is dropped.
                ConfigData.instance =new ConfigData();
            }
            return ConfigData.instance;
        }

        public static void WriteData()
        {
            FileIniDataParser fileIniDataParser = new FileIniDataParser();
            fileIniDataParser.WriteFile(ConfigData.iniPath, myIniData, Encoding.UTF8);
        }
    }
}
