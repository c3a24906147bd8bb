/*
 * Runs a firmware-update window for up to three USB HID devices (a mouse or keyboard, a 4K/8K
 * receiver and a 1K receiver) and pairs the mouse with the 4K receiver. At load, InitUI scans the
 * Config folder for updater executables. It takes each one's expected firmware version, VID, PID
 * and MCU count from its space-separated file name, hides panels whose updater is absent, and
 * reads each connected device's version over HID feature reports. An Update click starts a
 * BackgroundWorker that loads the updater through CXVIUpdaterDLL, waits until it answers on local
 * port 8124, and starts the update on a new thread whose callbacks feed the progress bar. The
 * worker's completion handler then polls shared status fields on the UI thread until success, a
 * stall or a timeout. USB plug events re-read the matching panel, except during pairing or while
 * the updater check reports true.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sunny.UI;
using System.Diagnostics;
using System.Net.Sockets;
using LibUsbDotNet.DeviceNotify;
using HidSharp;
using System.IO;
using System.Threading;

using ThreadTool;
using System.Text.RegularExpressions;

namespace CombineFirmwareUpdate
{
    public partial class FormNewUI : UIForm
    {
        /// <summary>
        /// Cleared by DoPair while it resets the 4K dongle, so OnDeviceNotifyEvent ignores the plug
        /// events that reset causes. It is set back once the dongle is found again or the wait
        /// gives up.
        /// </summary>
        private bool isPairEnable = true;

        /// <summary>
        /// Devices found afresh by DoPair on each attempt; target4KDongle is replaced while DoPair
        /// waits for the dongle to come back after its reset.
        /// </summary>
        private HidDevice targetDevMouse = null;
        private HidDevice target4KDongle = null;

        /// <summary>
        /// Per-MCU progress slots for the 4K receiver and the mouse. GetFw recreates each with
        /// twice the device's MCU count, all zero, and the ReportPerMcu callbacks show the integer
        /// average of all slots.
        /// </summary>
        private int[] PerList4KReceiver = new int[4];
        private int[] PerListMouse = new int[4];

        private string strNoneText = "Disconnected";
        private string strConnectedText = "connected, with FW vxx onboard.";
        private string strPleaseUpdateText = "Please update FW.";
        private string strUpToDateText = "Update Complete";
        private string strUpdatingText = "Updating...please wait";
        private string strUpdateCompleteText = "Update Complete.";

        /// <summary>
        /// Read by GetTargetDev to choose between a single HID scan and a repeated scan.
        /// </summary>
        private bool isDevArrive = false;

        /// <summary>
        /// Mouse updater data parsed from its file name by InitUI: VID and PID as hex text, the
        /// expected version string, and the MCU count, which is 1 if the count token is missing or
        /// not a number.
        /// </summary>
        private string hidDeviceVIDMouse = "";
        private string hidDevicePIDMouse = "";
        private string strFwVerMouse = "";
        private int hidDeviceMouseMCUCount = 1;

        /// <summary>
        /// Same values for the 4K/8K receiver updater.
        /// </summary>
        private string hidDeviceVID4KReceiver = "";
        private string hidDevicePID4KReceiver = "";
        private string strFwVer4KReceiver = "";
        private int hidDevice4KReceiverMCUCount = 1;

        /// <summary>
        /// Same values for the 1K receiver updater. DeviceArrive compares arriving devices against
        /// these field copies, not against the ini data.
        /// </summary>
        private string hidDeviceReceiverVID = "";
        private string hidDeviceReceiverPID = "";
        private string strFwVerReceiver = "";
        private int hidDeviceReceiverMCUCount = 1;

        /// <summary>
        /// One sender is used for every HID feature-report exchange: version reads, the pairing ID
        /// transfer and the dongle reset.
        /// </summary>
        private HidDeviceControl.FeatureReportSender reportSender = new HidDeviceControl.FeatureReportSender();

        /// <summary>
        /// Folder holding the updater executables, panel images and icon. It ends with a backslash
        /// so file names can be appended directly.
        /// </summary>
        private string strConfigFold = AppDomain.CurrentDomain.BaseDirectory + "Config\\";

        /// <summary>
        /// Raises OnDeviceNotify for USB arrivals and removals once the constructor subscribes to
        /// it.
        /// </summary>
        private IDeviceNotifier usbDeviceNotifier;

        /// <summary>
        /// Full path of the 1K receiver updater. InitUI sets it only when the file exists, and
        /// ThreadReceiverworker_DoWork checks it again before loading.
        /// </summary>
        public string strAppReceiver = "";

        /// <summary>
        /// Full path of the 4K updater. Thread4KReceiverworker_DoWork rebuilds the path from
        /// strConfigFold and the updater name instead of reading this field.
        /// </summary>
        public string strApp4KReceiver = "";

        /// <summary>
        /// Full path of the mouse updater, set by InitUI only when the file exists.
        /// </summary>
        public string strAppMouse = "";
        public int nPerReceiver = 0;
        public int nPerMouse = 0;
        /// <summary>
        /// Status bits per device. Bit 1 is set by the matching ReportPass callback and bit 2 by
        /// FormNewUI_FormClosing. The completion loops treat exactly 1 as success and any value of
        /// 2 or more as a reason to stop waiting.
        /// </summary>
        public int nReceiverStatus = 0;
        public int nMouseStatus = 0;
        public int n4KReceiverStatus = 0;

        /// <summary>
        /// Progress state shared by whichever update is running. nLastPer is the last percent
        /// shown, stopWatchLastPer restarts whenever it changes, and bVerify becomes true once the
        /// bar passes 50. CheckLastPer uses all three to detect a stall.
        /// </summary>
        public int nLastPer = 0;
        public bool bVerify = false;
        public Stopwatch stopWatchLastPer = new Stopwatch();

        /// <summary>
        /// Theme colors filled by InitUI from the theme section's "r,g,b" strings.
        /// </summary>
        public Color colorMain = Color.Blue;
        public Color colorMainHover = Color.Blue;

        public FormNewUI()
        {
            // InitializeComponent must run first so the controls exist before SetDoubleBuffer
            // walks them.
            InitializeComponent();
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);//用程序提供的子功能加速双缓冲
            this.UpdateStyles();
            SetDoubleBuffer(this);
            // Monitor device Plug and Play events.
            usbDeviceNotifier = DeviceNotifier.OpenDeviceNotifier();
            // The same handler receives both arrivals and removals; it tells them apart by
            // EventType.
            usbDeviceNotifier.OnDeviceNotify += OnDeviceNotifyEvent;
        }

        /// <summary>
        /// Adds the display name for a language code only when the language data has a section for
        /// it. comboxLanguage_SelectedIndexChanged maps the same display names back to codes, so
        /// the two lists must stay in step. Unknown codes add nothing.
        /// </summary>
        public void AddLanguageItem(string language)
        {
            if (Lang.IniLanguageData.IsExistLanguageSection(language))
            {
                switch(language)
                {
                    case "EN":
                        comboxLanguage.Items.Add("English");
                        break;
                    case "CN":
                        comboxLanguage.Items.Add("中文");
                        break;
                    case "JP":
                        comboxLanguage.Items.Add("Japanese");
                        break;
                    case "KR":
                        comboxLanguage.Items.Add("Korean");
                        break;
                    default:
                        break;
                }
            }
        }

        public void GetVIDPIDByUpdateName(string updaterName, ref string vid, ref string pid,ref string fw,ref string deviceName,ref int mcuCount)
        {
            string[] tokens = updaterName.Split(' ');

            int index = 0;
            foreach (string item in tokens)
            {
                if (item.Contains("Ate"))
                {
                    // The pre-decrement moves index onto the version token; the following += 2
                    // lands on the token right after the marker.
                    fw = tokens[--index];

                    index += 2;

                    vid = tokens[index];
                    pid = tokens[index+1];
                    // A count token that is not a base-10 integer, or lies past the end of the
                    // name, leaves mcuCount at 1 because the catch covers both the format and the
                    // index exception.
                    try
                    {
                        mcuCount = Convert.ToInt32(tokens[index + 2], 10);
                    }
                    catch (Exception)
                    {
                        mcuCount = 1;
                    }

                    deviceName = tokens[index - 3];
                    break;

                }
                index++;
            }
        }

        /// <summary>
        /// Rebuilds every panel for the current language and theme: colors, texts, updater
        /// discovery, panel hiding, handler wiring and a first version read. ResetLanguage calls it
        /// on load and on each language change, so each step must be repeatable. Handlers are
        /// detached before being attached, and a panel shrinks the window only while it is still
        /// visible.
        /// </summary>
        public void InitUI()
        {
            this.Text = Lang.IniLanguageData.getInstance().strTitle;
            lbTitle.Text = Lang.IniLanguageData.getInstance().strTitle;


            // strColor briefly holds the theme name here; it is overwritten with the theme's color
            // string below and then split.
            string theme = Lang.IniLanguageData.getInstance().strColor = Lang.IniLanguageData.getInstance().strTheme;
            String color = Lang.IniLanguageData.myIniData[theme]["Color"];
            String colorHover = Lang.IniLanguageData.myIniData[theme]["ColorHover"];

            Lang.IniLanguageData.getInstance().strColor = color;
            String strExternalPanel = Lang.IniLanguageData.myIniData[theme]["ExternalPanel"];
            string strProgressBarRadius = Lang.IniLanguageData.myIniData[theme]["ProgressBarRadius"];

            // Color strings are decimal "red,green,blue" triples such as "255,161,74". Each part
            // goes through Convert.ToInt32, so fewer than three parts or a non-numeric part throws
            // here.
            var red = Lang.IniLanguageData.getInstance().strColor.Split(',')[0];
            var green = Lang.IniLanguageData.getInstance().strColor.Split(',')[1];
            var blue = Lang.IniLanguageData.getInstance().strColor.Split(',')[2];

            colorMain = Color.FromArgb(Convert.ToInt32(red), Convert.ToInt32(green), Convert.ToInt32(blue));
            var hoverRed = colorHover.Split(',')[0];
            var hoverGreen = colorHover.Split(',')[1];
            var hoverBlue = colorHover.Split(',')[2];

            colorMainHover = Color.FromArgb(Convert.ToInt32(hoverRed), Convert.ToInt32(hoverGreen), Convert.ToInt32(hoverBlue));
            comboxLanguage.RectColor = colorMain;
            comboxLanguage.ItemRectColor = colorMain;
            comboxLanguage.ItemSelectBackColor = colorMain;
            RectColor = colorMain;

            // Each update panel's frame and button states get the main color. Because hover, press
            // and selected fills equal the normal fill, the button does not change color on
            // interaction.
            ucUpdateItem1KReceiver.pgPanel.RectColor = colorMain;
            ucUpdateItem1KReceiver.btnUpdater.FillColor = colorMain;
            ucUpdateItem1KReceiver.btnUpdater.FillHoverColor = colorMain;
            ucUpdateItem1KReceiver.btnUpdater.FillPressColor = colorMain;
            ucUpdateItem1KReceiver.btnUpdater.FillSelectedColor = colorMain;
            ucUpdateItem1KReceiver.btnUpdater.RectHoverColor = colorMain;
            ucUpdateItem1KReceiver.btnUpdater.RectPressColor = colorMain;
            ucUpdateItem1KReceiver.btnUpdater.RectSelectedColor = colorMain;

            ucUpdateItem1KReceiver.btnGetFWVer.MarkColor = colorMain;
            ucUpdateItem1KReceiver.lbResult.ForeColor = colorMain;

            ucUpdateItem4KDongle.pgPanel.RectColor = colorMain;
            ucUpdateItem4KDongle.btnUpdater.FillColor = colorMain;
            ucUpdateItem4KDongle.btnUpdater.FillHoverColor = colorMain;
            ucUpdateItem4KDongle.btnUpdater.FillPressColor = colorMain;
            ucUpdateItem4KDongle.btnUpdater.FillSelectedColor = colorMain;
            ucUpdateItem4KDongle.btnUpdater.RectColor = colorMain;
            ucUpdateItem4KDongle.btnUpdater.RectHoverColor = colorMain;
            ucUpdateItem4KDongle.btnUpdater.RectPressColor = colorMain;
            ucUpdateItem4KDongle.btnUpdater.RectSelectedColor = colorMain;

            ucUpdateItem4KDongle.btnGetFWVer.MarkColor = colorMain;
            ucUpdateItem4KDongle.lbResult.ForeColor = colorMain;

            ucUpdateItemMouse.pgPanel.RectColor = colorMain;
            ucUpdateItemMouse.btnUpdater.FillColor = colorMain;
            ucUpdateItemMouse.btnUpdater.FillHoverColor = colorMain;
            ucUpdateItemMouse.btnUpdater.FillPressColor = colorMain;
            ucUpdateItemMouse.btnUpdater.FillSelectedColor = colorMain;
            ucUpdateItemMouse.btnUpdater.RectColor = colorMain;
            ucUpdateItemMouse.btnUpdater.RectHoverColor = colorMain;
            ucUpdateItemMouse.btnUpdater.RectPressColor = colorMain;
            ucUpdateItemMouse.btnUpdater.RectSelectedColor = colorMain;

            ucUpdateItemMouse.btnGetFWVer.MarkColor = colorMain;
            ucUpdateItemMouse.lbResult.ForeColor = colorMain;

            // Pair button border states follow the theme. Its caption and tips come from the
            // language data, and the status line starts empty.
            ucPairItem8KDongleAndMouse.btnPair.RectColor = colorMain;
            ucPairItem8KDongleAndMouse.btnPair.RectHoverColor = colorMain;
            ucPairItem8KDongleAndMouse.btnPair.RectPressColor = colorMain;
            ucPairItem8KDongleAndMouse.btnPair.RectSelectedColor = colorMain;
            ucPairItem8KDongleAndMouse.btnPair.Text = Lang.IniLanguageData.getInstance().strPairBtn;

            ucPairItem8KDongleAndMouse.lbPairMsg.Text = Lang.IniLanguageData.getInstance().strPairTips;
            ucPairItem8KDongleAndMouse.lbPairStatus.Text = "";

            // ExternalPanel "0" makes the progress frames and the form border transparent. The
            // matching header and font changes follow once the panels are set up.
            if (strExternalPanel == "0")
            {
                ucUpdateItemMouse.pgPanel.RectColor = Color.Transparent;
                ucUpdateItem4KDongle.pgPanel.RectColor = Color.Transparent;
                ucUpdateItem1KReceiver.pgPanel.RectColor = Color.Transparent;
                RectColor = Color.Transparent;
            }

            // Tips text uses ';' as a line separator. "a;b" becomes a and b on separate lines, and
            // each part is followed by a CR LF, including the last one.
            if (Lang.IniLanguageData.getInstance().strTips.Contains(";"))
            {
                lbTips.Text = "";
                string[] arr = Lang.IniLanguageData.getInstance().strTips.Split(';');
                foreach (string item in arr)
                {
                    lbTips.Text += item;
                    lbTips.Text += "\r\n";
                }
            }
            else
            {
                lbTips.Text = Lang.IniLanguageData.getInstance().strTips;
            }
            ucUpdateItem1KReceiver.btnGetFWVer.Text = Lang.IniLanguageData.getInstance().strGetFWVer;
            ucUpdateItem4KDongle.btnGetFWVer.Text = Lang.IniLanguageData.getInstance().strGetFWVer;
            ucUpdateItemMouse.btnGetFWVer.Text = Lang.IniLanguageData.getInstance().strGetFWVer;


            // Each executable in the Config folder is classed by its name. "Mouse", "Keyboard" or
            // "KB" goes to the mouse panel; "4K Receiver" or "8K Receiver" goes to the 4K panel;
            // "1K Receiver", or "Receiver" without "4K", goes to the 1K panel. The first matching
            // test wins, and a later file of the same class replaces the earlier one's settings.
            DirectoryInfo folder = new DirectoryInfo(strConfigFold);
            foreach (FileInfo file in folder.GetFiles())
            {
                // The extension test is a substring test on the lower-cased extension, so any
                // extension containing "exe" passes.
                if (!file.Extension.ToLower().Contains("exe"))
                    continue;
                if (file.Name.Contains("Mouse") || file.Name.Contains("Keyboard") || file.Name.Contains("KB"))
                {
                    Lang.IniLanguageData.getInstance().strUpdaterMouse = file.Name;
                    // The parsed VID and PID are written into the in-memory ini data under
                    // "Device", "4KReceiver" or "1KReceiver". GetFw, CheckDevice and DoPair read
                    // them from there, while DeviceArrive uses the field copies.
                    Lang.IniLanguageData.myIniData["App"]["MouseUpdater"] = file.Name;

                    string vid = "";
                    string pid = "";
                    string deviceName = "";
                    GetVIDPIDByUpdateName(file.Name, ref vid, ref pid, ref strFwVerMouse, ref deviceName, ref hidDeviceMouseMCUCount);

                    Lang.IniLanguageData.myIniData["Device"]["VID"] = vid;
                    Lang.IniLanguageData.myIniData["Device"]["PID"] = pid;

                    hidDeviceVIDMouse = vid;
                    hidDevicePIDMouse = pid;
                    // The panel image is optional. The previous image is disposed before it is
                    // replaced, so repeated InitUI calls release the old bitmap.
                    if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Config\\Device.png"))
                    {
                        Bitmap image = new Bitmap(AppDomain.CurrentDomain.BaseDirectory + "Config\\Device.png");
                        if (ucUpdateItemMouse.BackgroundImage != null)
                            ucUpdateItemMouse.BackgroundImage.Dispose();
                        ucUpdateItemMouse.BackgroundImage = image;
                    }
                }
                else if (file.Name.Contains("4K Receiver") || file.Name.Contains("8K Receiver"))
                {
                    Lang.IniLanguageData.getInstance().strUpdater4KDongle = file.Name;
                    Lang.IniLanguageData.myIniData["App"]["4KDongleUpdater"] = file.Name;

                    string vid = "";
                    string pid = "";
                    string deviceName = "";
                    GetVIDPIDByUpdateName(file.Name, ref vid, ref pid, ref strFwVer4KReceiver, ref deviceName, ref hidDevice4KReceiverMCUCount);

                    Lang.IniLanguageData.myIniData["4KReceiver"]["VID"] = vid;
                    Lang.IniLanguageData.myIniData["4KReceiver"]["PID"] = pid;

                    hidDeviceVID4KReceiver = vid;
                    hidDevicePID4KReceiver = pid;
                    if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Config\\4KReceiver.png"))
                    {
                        Bitmap image = new Bitmap(AppDomain.CurrentDomain.BaseDirectory + "Config\\4KReceiver.png");
                        if (ucUpdateItem4KDongle.BackgroundImage != null)
                            ucUpdateItem4KDongle.BackgroundImage.Dispose();
                        ucUpdateItem4KDongle.BackgroundImage = image;
                    }
                }
                else if (file.Name.Contains("1K Receiver") || !file.Name.Contains("4K") && file.Name.Contains("Receiver"))
                {
                    Lang.IniLanguageData.getInstance().strUpdaterDongle = file.Name;
                    Lang.IniLanguageData.myIniData["App"]["DongleUpdater"] = file.Name;

                    string vid = "";
                    string pid = "";
                    string deviceName = "";
                    GetVIDPIDByUpdateName(file.Name, ref vid, ref pid, ref strFwVerReceiver, ref deviceName, ref hidDeviceReceiverMCUCount);

                    Lang.IniLanguageData.myIniData["1KReceiver"]["VID"] = vid;
                    Lang.IniLanguageData.myIniData["1KReceiver"]["PID"] = pid;

                    hidDeviceReceiverVID = vid;
                    hidDeviceReceiverPID = pid;

                    if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Config\\1KReceiver.png"))
                    {
                        Bitmap image = new Bitmap(AppDomain.CurrentDomain.BaseDirectory + "Config\\1KReceiver.png");
                        if (ucUpdateItem1KReceiver.BackgroundImage != null)
                            ucUpdateItem1KReceiver.BackgroundImage.Dispose();
                        ucUpdateItem1KReceiver.BackgroundImage = image;
                    }
                }
            }

            Lang.IniLanguageData.setInstance(Lang.IniLanguageData.getInstance().strLanguage);

            if (File.Exists(strConfigFold + Lang.IniLanguageData.getInstance().strUpdaterMouse))
            {
                ucUpdateItemMouse.lbUpdateMsg.Text = Lang.IniLanguageData.getInstance().strTitleMouse??"";
                strAppMouse = strConfigFold + Lang.IniLanguageData.getInstance().strUpdaterMouse;

                var items = Lang.IniLanguageData.getInstance().strUpdaterMouse.Split(' ');
                string fwVer = "";
                string prefix = "";
                foreach(var item in items)
                {
                    if(item.Contains("00."))
                    {
                        fwVer = item;
                        this.Text = prefix + this.Text + fwVer.Split('.')[2];
                        lbTitle.Text = items[1] + " FW Updater v" + fwVer.Split('.')[2];
                        break;
                    }
                    prefix += item;
                    prefix += " ";
                }
            }
            else
            {
                // Removing a panel shortens the window by the panel height plus its top margin and
                // moves the window down by half that amount, which keeps the center in place. For
                // the 129-pixel mouse panel with margin 0, the height drops by 129 and Top rises
                // by 64. The Visible check stops a second InitUI call from shrinking the window
                // again.
                if (ucUpdateItemMouse.Visible)
                {
                    this.Height = this.Height - (ucUpdateItemMouse.Height + ucUpdateItemMouse.Margin.Top);
                    this.Top = this.Top + (ucUpdateItemMouse.Height + ucUpdateItemMouse.Margin.Top) / 2;
                }
                ucUpdateItemMouse.Visible = false;
                
            }

            // Same rule for the 1K receiver panel; strAppReceiver is set only when its updater
            // exists.
            if (File.Exists(strConfigFold + Lang.IniLanguageData.getInstance().strUpdaterDongle))
            {
                ucUpdateItem1KReceiver.lbUpdateMsg.Text = Lang.IniLanguageData.getInstance().strTitleReceiver ?? "";
                strAppReceiver = strConfigFold + Lang.IniLanguageData.getInstance().strUpdaterDongle;
            }
            else
            {
                if (ucUpdateItem1KReceiver.Visible)
                {
                    this.Height = this.Height - (ucUpdateItem1KReceiver.Height + ucUpdateItem1KReceiver.Margin.Top);
                    this.Top = this.Top + (ucUpdateItem1KReceiver.Height + ucUpdateItem1KReceiver.Margin.Top) / 2;
                }
                ucUpdateItem1KReceiver.Visible = false;
                
            }

            // Same rule for the 4K panel; strApp4KReceiver is set only when its updater exists.
            if (File.Exists(strConfigFold + Lang.IniLanguageData.getInstance().strUpdater4KDongle))
            {
                ucUpdateItem4KDongle.lbUpdateMsg.Text = Lang.IniLanguageData.getInstance().strTitle4KReceiver ?? "";
                strApp4KReceiver = strConfigFold + Lang.IniLanguageData.getInstance().strUpdater4KDongle;
            }
            else
            {
                if (ucUpdateItem4KDongle.Visible)
                {
                    this.Height = this.Height - (ucUpdateItem4KDongle.Height + ucUpdateItem4KDongle.Margin.Top);
                    this.Top = this.Top + (ucUpdateItem4KDongle.Height + ucUpdateItem4KDongle.Margin.Top) / 2;
                }
                ucUpdateItem4KDongle.Visible = false;
            }

            // Detaching before attaching leaves exactly one handler per button across repeated
            // InitUI calls. Removing a handler that was never attached does nothing.
            ucUpdateItem1KReceiver.btnUpdater.Click -= btnReceiverUpdater_Click;
            ucUpdateItem4KDongle.btnUpdater.Click -= b4KUpdater_Click;
            ucUpdateItemMouse.btnUpdater.Click -= btnMouseUpdater_Click;


            ucUpdateItem1KReceiver.btnUpdater.Click += btnReceiverUpdater_Click;
            ucUpdateItem4KDongle.btnUpdater.Click += b4KUpdater_Click;
            ucUpdateItemMouse.btnUpdater.Click += btnMouseUpdater_Click;


            ucUpdateItem1KReceiver.btnGetFWVer.Click -= GetFWVer_Click;
            ucUpdateItem4KDongle.btnGetFWVer.Click -= GetFWVer_Click;
            ucUpdateItemMouse.btnGetFWVer.Click -= GetFWVer_Click;


            ucUpdateItem1KReceiver.btnGetFWVer.Click += GetFWVer_Click;
            ucUpdateItem4KDongle.btnGetFWVer.Click += GetFWVer_Click;
            ucUpdateItemMouse.btnGetFWVer.Click += GetFWVer_Click;

            // Initial read of all three devices. strFw and isUpdate are scratch values shared by
            // the three calls, and their results are not used here.
            string strFw = "";
            bool isUpdate = false;
            GetFw(ucUpdateItemMouse.btnGetFWVer, ref strFw, ref isUpdate);
            GetFw(ucUpdateItem4KDongle.btnGetFWVer, ref strFw, ref isUpdate);
            GetFw(ucUpdateItem1KReceiver.btnGetFWVer, ref strFw, ref isUpdate);

            // Update buttons and group headers take the device titles; a title "Mouse Update"
            // gives the header "*Mouse Update* :".
            ucUpdateItem1KReceiver.btnUpdater.Text = Lang.IniLanguageData.getInstance().strTitleReceiver;
            ucUpdateItem4KDongle.btnUpdater.Text = Lang.IniLanguageData.getInstance().strTitle4KReceiver;
            ucUpdateItemMouse.btnUpdater.Text = Lang.IniLanguageData.getInstance().strTitleMouse;

            ucUpdateItem1KReceiver.gbox.Text = "*" + ucUpdateItem1KReceiver.btnUpdater.Text + "* :";
            ucUpdateItem4KDongle.gbox.Text = "*" + ucUpdateItem4KDongle.btnUpdater.Text + "* :";
            ucUpdateItemMouse.gbox.Text = "*" + ucUpdateItemMouse.btnUpdater.Text + "* :";

            // With ExternalPanel "0", the group headers are cleared, the frames are made
            // transparent and one font is applied to every control recursively. Tips, language
            // list and result labels then get their own colors and fonts, because
            // SetAllControlsFont has just overwritten them.
            if (strExternalPanel == "0")
            {
                ucUpdateItem1KReceiver.gbox.Text = "";
                ucUpdateItem4KDongle.gbox.Text = "";
                ucUpdateItemMouse.gbox.Text = "";

                ucUpdateItemMouse.gbox.RectColor = Color.Transparent;
                ucUpdateItem4KDongle.gbox.RectColor = Color.Transparent;
                ucUpdateItem1KReceiver.gbox.RectColor = Color.Transparent;

                ucPairItem8KDongleAndMouse.gbox.Text = "";
                ucPairItem8KDongleAndMouse.gbox.RectColor = Color.Transparent;

                SetAllControlsFont(this, new Font("Microsoft Sans Serif", 12));

                lbTips.ForeColor = Color.Red;
                lbTips.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Italic, GraphicsUnit.Point, ((byte)(0)));
                comboxLanguage.ItemSelectBackColor = colorMain;
                comboxLanguage.ItemHoverColor = colorMainHover;

                ucUpdateItemMouse.lbResult.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
                ucUpdateItem1KReceiver.lbResult.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
                ucUpdateItem4KDongle.lbResult.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
            }

            // The title font and the language box position are applied in every theme, after any
            // font pass.
            lbTitle.Font = new Font("Microsoft Sans Serif", 20, FontStyle.Bold);
            comboxLanguage.Location = new System.Drawing.Point(543, 6);
            // Any exception from setting a transparent fill is ignored, and the box keeps its
            // previous fill.
            try
            {
                 comboxLanguage.FillColor = System.Drawing.Color.Transparent;
            }
            catch(Exception)
            { }
            
            
            // The version line comes from the executing assembly's version. Every language other
            // than EN gets the Chinese label.
            if (Lang.IniLanguageData.getInstance().strLanguage == "EN")
            {
                lbSWVer.Text = "Software version:v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            else
            {
                lbSWVer.Text = "软件版本:v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Sets the font on every descendant of form, depth first. The starting control's own font
        /// is left unchanged.
        /// </summary>
        public void SetAllControlsFont(Control form, Font font)
        {
            foreach (Control control in form.Controls)
            {
                control.Font = font;

                if (control.HasChildren)
                {
                    SetAllControlsFont(control, font);
                }
            }
        }

        /// <summary>
        /// Reads the firmware of the device shown by the panel containing label and refreshes that
        /// panel. The grandparent name chooses the device: "MS" for the mouse, "4K" for the 4K
        /// receiver, "1K" for the 1K receiver. Returns true if the device was found. bNeedUpdate is
        /// true only when the read version differs from the expected one. Only CN and EN produce
        /// the status and result text. For other languages, only the plain version line is set,
        /// and bNeedUpdate and the Update button follow the same rule.
        /// </summary>
        public bool GetFw(UIMarkLabel label, ref string fwVer, ref bool bNeedUpdate, bool bUpdaterMsgReset = true,bool bUpdateResultText = true)
        {
            // The theme name only selects between message branches. As a side effect, strColor is
            // left holding the theme name rather than a color string until InitUI runs again.
            string theme = Lang.IniLanguageData.getInstance().strColor = Lang.IniLanguageData.getInstance().strTheme;

            // The Update click handlers pass false here, so the old message stays visible during
            // the read. The gray color and the cleared percent text are applied either way.
            if (bUpdaterMsgReset)
            {
                label.Parent.Controls["lbUpdateMsg"].Text = "";
                label.Parent.Controls["lbUpdateMsg"].Refresh();
            }
            label.Parent.Controls["lbUpdateMsg"].ForeColor = Color.FromArgb(88, 89, 90);
            label.Parent.Controls["lbPer"].Text = "";
            // The panel is identified by its grandparent's name. The update items are named
            // ucUpdateItemMS, ucUpdateItem4K and ucUpdateItem1K, so renaming them breaks this
            // lookup and leaves VID and PID empty.
            Control parent = label.Parent.Parent;
            string VID = "";
            string PID = "";
            if (parent.Name.Contains("MS"))
            {
                VID = Lang.IniLanguageData.myIniData["Device"]["VID"];
                PID = Lang.IniLanguageData.myIniData["Device"]["PID"];
                
            }
            else if(parent.Name.Contains("4K"))
            {
                VID = Lang.IniLanguageData.myIniData["4KReceiver"]["VID"];
                PID = Lang.IniLanguageData.myIniData["4KReceiver"]["PID"];
            }
            else if (parent.Name.Contains("1K"))
            {
                VID = Lang.IniLanguageData.myIniData["1KReceiver"]["VID"];
                PID = Lang.IniLanguageData.myIniData["1KReceiver"]["PID"];
            }


            string targetFw = "";
            string targetDeviceName = "";
            int mcuCount = 1;
            // The expected version, display name and MCU count come from the matching panel. The
            // name is the panel title with "升级" and "Update" removed, so "Mouse Update" gives
            // "Mouse". The mouse and 4K slot arrays are recreated here with mcuCount × 2 zeroed
            // slots.
            if (parent.Name.Contains("MS"))
            {
                targetFw = strFwVerMouse;
                targetDeviceName = Lang.IniLanguageData.getInstance().strTitleMouse.Replace("升级", "").Replace("Update", "").Trim();
                mcuCount = hidDeviceMouseMCUCount;
                PerListMouse = new int[mcuCount * 2];
            }
            if (parent.Name.Contains("4K"))
            {
                targetFw = strFwVer4KReceiver;
                targetDeviceName = Lang.IniLanguageData.getInstance().strTitle4KReceiver.Replace("升级", "").Replace("Update", "").Trim();
                mcuCount = hidDevice4KReceiverMCUCount;
                PerList4KReceiver = new int[mcuCount * 2];
            }
            if (parent.Name.Contains("1K"))
            {
                targetFw = strFwVerReceiver;
                targetDeviceName = Lang.IniLanguageData.getInstance().strTitleReceiver.Replace("升级", "").Replace("Update", "").Trim();
                mcuCount = hidDeviceReceiverMCUCount;
            }

            // Upper-casing matches GetTargetDev, which compares against four-digit upper-case hex.
            var deviceVID = VID.ToUpper();
            var devicePID = PID.ToUpper();

            HidDevice myDevice = GetTargetDev(deviceVID, devicePID);
            if (myDevice != null)
            {
                // fw is "" when the read fails, otherwise "aa.bb.cc.dd". Later messages show only
                // its third field.
                string fw = GetDeviceIDFWVersion(myDevice, targetFw, mcuCount);

                fwVer = fw;
                if (Lang.IniLanguageData.getInstance().strLanguage == "EN")
                {
                    label.Parent.Controls["lbUpdateMsg"].Text = "Firmware Version:v" + fw;
                }
                else
                {
                    label.Parent.Controls["lbUpdateMsg"].Text = "固件版本:v" + fw;
                }

                // CN: an equal version disables Update and hides the progress. A different version
                // enables Update, shows the progress bar reset to 0 and sets bNeedUpdate. A
                // version without '.', such as an empty read, is shown whole instead of by its
                // third field.
                if (Lang.IniLanguageData.getInstance().strLanguage == "CN")
                {
                    if (fw == targetFw)
                    {
                        if (!theme.Contains("MELRADEX"))
                        {
                            label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + "已连接电脑,无需升级,版本:v" + fw.Split('.')[2];
                            if(bUpdateResultText)
                                label.Parent.Controls["lbResult"].Text = targetDeviceName + "升级完成";
                        } 
                        else
                        {
                            label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + "已连接电脑,无需升级,版本:v" + fw.Split('.')[2];
                            if (bUpdateResultText)
                                label.Parent.Controls["lbResult"].Text = targetDeviceName + "升级完成";
                        }
                        bNeedUpdate = false;
                        label.Parent.Controls["btnUpdater"].Enabled = false;
                        label.Parent.Controls["lbPer"].Visible = false;
                        label.Parent.Controls["pgPanel"].Visible = false;
                    }
                    else
                    {
                        if (fw != "" && fw.Contains("."))
                        {
                            if (!theme.Contains("MELRADEX"))
                            {
                                label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + "已连接电脑,版本:v" + fw.Split('.')[2];
                                if (bUpdateResultText)
                                    label.Parent.Controls["lbResult"].Text = "请升级";
                            }
                            else
                            {
                                label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + "已连接电脑,版本:v" + fw.Split('.')[2];
                                if (bUpdateResultText)
                                    label.Parent.Controls["lbResult"].Text = "请升级";
                            }
                                
                            label.Parent.Controls["btnUpdater"].Enabled = true;
                            label.Parent.Controls["lbPer"].Visible = true;
                            label.Parent.Controls["pgPanel"].Visible = true;
                            (label.Parent.Controls["pgPanel"].Controls[0] as UIProcessBar).Value = 0;
                            bNeedUpdate = true;
                        }
                        else
                        {
                            if (!theme.Contains("MELRADEX"))
                            {
                                label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + "已连接电脑,版本:v" + fw;
                                if (bUpdateResultText)
                                    label.Parent.Controls["lbResult"].Text = "请升级";
                            }
                            else
                            {
                                label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + "已连接电脑,版本:v" + fw;
                                if (bUpdateResultText)
                                    label.Parent.Controls["lbResult"].Text = "请升级";
                            }
                            label.Parent.Controls["btnUpdater"].Enabled = true;
                            label.Parent.Controls["lbPer"].Visible = true;
                            label.Parent.Controls["pgPanel"].Visible = true;
                            (label.Parent.Controls["pgPanel"].Controls[0] as UIProcessBar).Value = 0;
                            bNeedUpdate = true;
                        }

                    }

                }
                else if (Lang.IniLanguageData.getInstance().strLanguage == "EN")
                {
                    
                    // EN follows the same rules as CN, using the English field texts for status
                    // and result.
                    if (fw == targetFw)
                    {
                        if (!theme.Contains("MELRADEX"))
                        {
                            label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + " " + strConnectedText.Replace("xx", fw.Split('.')[2]);
                            if (bUpdateResultText)
                                label.Parent.Controls["lbResult"].Text = strUpToDateText ?? "";
                        }
                        else
                        {
                            label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + " " + strConnectedText.Replace("xx", fw.Split('.')[2]);
                            if (bUpdateResultText)
                                label.Parent.Controls["lbResult"].Text = strUpToDateText ?? "";
                        }
                        label.Parent.Controls["btnUpdater"].Enabled = false;
                        label.Parent.Controls["lbPer"].Visible = false;
                        label.Parent.Controls["pgPanel"].Visible = false;
                        bNeedUpdate = false;
                    }
                    else
                    {
                        if (fw != "" && fw.Contains("."))
                        {
                            if (!theme.Contains("MELRADEX"))
                            {
                                label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + " " + strConnectedText.Replace("xx", fw.Split('.')[2]);
                                if (bUpdateResultText)
                                    label.Parent.Controls["lbResult"].Text = strPleaseUpdateText ?? "";
                            } 
                            else
                            {
                                label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + " " + strConnectedText.Replace("xx", fw.Split('.')[2]);
                                if (bUpdateResultText)
                                    label.Parent.Controls["lbResult"].Text = strPleaseUpdateText ?? "";
                            }
                            label.Parent.Controls["btnUpdater"].Enabled = true;
                            label.Parent.Controls["lbPer"].Visible = true;
                            label.Parent.Controls["pgPanel"].Visible = true;
                            (label.Parent.Controls["pgPanel"].Controls[0] as UIProcessBar).Value = 0;
                            bNeedUpdate = true;
                        }
                        else
                        {
                            if (!theme.Contains("MELRADEX"))
                            {
                                label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + " " + strConnectedText.Replace("xx", fw);
                                if (bUpdateResultText)
                                    label.Parent.Controls["lbResult"].Text = strPleaseUpdateText ?? "";
                            } 
                            else
                            {
                                label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + " " + strConnectedText.Replace("xx", fw);
                                if (bUpdateResultText)
                                    label.Parent.Controls["lbResult"].Text = strPleaseUpdateText ?? "";
                            }    
                            
                            label.Parent.Controls["btnUpdater"].Enabled = true;
                            label.Parent.Controls["lbPer"].Visible = true;
                            label.Parent.Controls["pgPanel"].Visible = true;
                            (label.Parent.Controls["pgPanel"].Controls[0] as UIProcessBar).Value = 0;
                            bNeedUpdate = true;
                        }
                    }
                }
                else
                {
                    // Other languages use a plain comparison for bNeedUpdate, the button and the
                    // progress visibility. An empty read counts as needing an update whenever the
                    // target version is not empty.
                    bNeedUpdate = fw != targetFw;
                    label.Parent.Controls["btnUpdater"].Enabled = bNeedUpdate;
                    label.Parent.Controls["lbPer"].Visible = bNeedUpdate;
                    label.Parent.Controls["pgPanel"].Visible = bNeedUpdate;
                }

                return true;
            }
            else
            {
                // No device: a disconnected message is shown and Update and progress are hidden.
                // lbResult keeps its previous text.
                if (Lang.IniLanguageData.getInstance().strLanguage == "EN")
                {
                    label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + " " + strNoneText;
                }
                else
                {
                    label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + "未连接";
                }

                label.Parent.Controls["btnUpdater"].Enabled = false;
                label.Parent.Controls["lbPer"].Visible = false;
                label.Parent.Controls["pgPanel"].Visible = false;
                bNeedUpdate = false;
                return false;
            }
        }


        /// <summary>
        /// Reads the version of device ID 0 only and shows it with the device name. Unlike GetFw,
        /// it picks the device by the label's direct parent name and changes no buttons.
        /// </summary>
        public bool CheckDevice(UIMarkLabel label)
        {
            label.Parent.Controls["lbUpdateMsg"].Text = "";
            label.Parent.Controls["lbUpdateMsg"].Refresh();


            string name = label.Parent.Name;
            string VID = "";
            string PID = "";
            if (name.Contains("MS"))
            {
                VID = Lang.IniLanguageData.myIniData["Device"]["VID"];
                PID = Lang.IniLanguageData.myIniData["Device"]["PID"];
            }
            else if (name.Contains("4K"))
            {
                VID = Lang.IniLanguageData.myIniData["4KReceiver"]["VID"];
                PID = Lang.IniLanguageData.myIniData["4KReceiver"]["PID"];
            }
            else if (name.Contains("1K"))
            {
                VID = Lang.IniLanguageData.myIniData["1KReceiver"]["VID"];
                PID = Lang.IniLanguageData.myIniData["1KReceiver"]["PID"];
            }


            string targetFw = "";
            string targetDeviceName = "";
            if (label.Parent.Name.Contains("MS"))
            {
                targetFw = strFwVerMouse;
                targetDeviceName = Lang.IniLanguageData.getInstance().strTitleMouse.Replace("升级", "").Replace("Update", "").Trim();
            }
            if (label.Parent.Name.Contains("4K"))
            {
                targetFw = strFwVer4KReceiver;
                targetDeviceName = Lang.IniLanguageData.getInstance().strTitle4KReceiver.Replace("升级", "").Replace("Update", "").Trim();
            }
            if (label.Parent.Name.Contains("1K"))
            {
                targetFw = strFwVerReceiver;
                targetDeviceName = Lang.IniLanguageData.getInstance().strTitleReceiver.Replace("升级", "").Replace("Update", "").Trim();
            }

            var deviceVID = VID.ToUpper();
            var devicePID = PID.ToUpper();

            HidDevice myDevice = GetTargetDev(deviceVID, devicePID);
            if (myDevice != null)
            {

                string fw = GetFWVersion(myDevice,0);
                if (Lang.IniLanguageData.getInstance().strLanguage == "EN")
                {
                    label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + " Firmware Version:v" + fw;
                }
                else
                {
                    label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + " 固件版本:v" + fw;
                }

                return true;

            }
            else
            {
                if (Lang.IniLanguageData.getInstance().strLanguage == "EN")
                {
                    label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + " " + strNoneText;
                }
                else
                {
                    label.Parent.Controls["lbUpdateMsg"].Text = targetDeviceName + "未连接";
                }

                return false;
            }
        }

        /// <summary>
        /// Clicking a panel's version label re-reads just that panel, clearing its message and
        /// rewriting its result text.
        /// </summary>
        private void GetFWVer_Click(object sender, EventArgs e)
        {
            UIMarkLabel label = sender as UIMarkLabel;
            string strFw = "";
            bool isUpdate = false;
            GetFw(label, ref strFw, ref isUpdate, true,true);
        }

        /// <summary>
        /// Load calls ThreadExitis for "FirmwareUpdate" with true, then builds the whole UI through
        /// ResetLanguage. The pair handler is attached here and only here, so it is wired once even
        /// though InitUI runs again on each language change.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            ThreadUtils.ThreadExitis("FirmwareUpdate", true, false);
            ResetLanguage();

            string strLogoFile = AppDomain.CurrentDomain.BaseDirectory + "Config\\logo.ico";
            if(File.Exists(strLogoFile))
            {
                this.Icon = new Icon(strLogoFile);
            }
            ucPairItem8KDongleAndMouse.btnPair.Click += BtnPair_Click;
            ucPairItem8KDongleAndMouse.btnPair.Enabled = false;

            // Pair enable rule: both the mouse and the 4K messages must contain a digit, as the
            // connected-version texts from GetFw do. The same test runs after plug events and
            // after mouse and 4K updates.
            bool mouseMsgHasDigit = System.Text.RegularExpressions.Regex.IsMatch(ucUpdateItemMouse.lbUpdateMsg.Text, @"\d");
            bool dongleMsgHasDigit = System.Text.RegularExpressions.Regex.IsMatch(ucUpdateItem4KDongle.lbUpdateMsg.Text, @"\d");
            if (mouseMsgHasDigit && dongleMsgHasDigit)
            {
                ucPairItem8KDongleAndMouse.btnPair.Enabled = true;
            }
            else
            {
                ucPairItem8KDongleAndMouse.btnPair.Enabled = false;
            }
        }

        private void BtnPair_Click(object sender, EventArgs e)
        {
            DoPair();
        }

        /// <summary>
        /// Pairs the mouse with the 4K dongle. It reads a 4-byte ID from the mouse (response[7..10])
        /// and writes it to the dongle with receiver device ID 1. It then resets the dongle and
        /// waits for it to enumerate again. Both devices must be found first, otherwise nothing
        /// changes.
        /// </summary>
        public void DoPair()
        {
            string vidMouse = Lang.IniLanguageData.myIniData["Device"]["VID"];
            string pidMouse = Lang.IniLanguageData.myIniData["Device"]["PID"];

            string vid4KDongle = Lang.IniLanguageData.myIniData["4KReceiver"]["VID"];
            string pid4KDongle = Lang.IniLanguageData.myIniData["4KReceiver"]["PID"];

            // Both devices are looked up from the ini VID and PID on every attempt. If either is
            // missing, the buttons and status are left exactly as they were.
            targetDevMouse = GetTargetDev(vidMouse.ToUpper(), pidMouse.ToUpper());
            target4KDongle = GetTargetDev(vid4KDongle.ToUpper(), pid4KDongle.ToUpper());

            if (targetDevMouse == null || target4KDongle == null)
            {
                return;
            }

            // The update button states are saved so they can be restored after pairing. DoEvents
            // lets the wait text paint, because the rest of pairing runs on the UI thread and
            // blocks it.
            bool isMouseUpdateEnable = ucUpdateItemMouse.btnUpdater.Enabled;
            bool is4KDongleUpdateEnable = ucUpdateItem4KDongle.btnUpdater.Enabled;
            ucUpdateItemMouse.btnUpdater.Enabled = false;
            ucUpdateItem4KDongle.btnUpdater.Enabled = false;
            ucPairItem8KDongleAndMouse.btnPair.Enabled = false;
            ucPairItem8KDongleAndMouse.lbPairStatus.Text = Lang.IniLanguageData.getInstance().strPairWait;
            ucPairItem8KDongleAndMouse.lbPairStatus.Refresh();
            System.Windows.Forms.Application.DoEvents();

            // Buffers are sized by the mouse's max feature report length, which GetTargetDev only
            // accepts when it is 65.
            byte[] request = new byte[targetDevMouse.GetMaxFeatureReportLength()];
            bool returnResult = false;
            byte[] response = new byte[targetDevMouse.GetMaxFeatureReportLength()];
            int timeout = 200;

            // Same request layout as GetFWVersion: byte 3 selects the device ID, bytes 4 and 6
            // carry the command values, and reply data starts at byte 7.
            request[3] = 0x00; // DEV_ID
            request[4] = 0x04;
            request[6] = 0x8A;
            returnResult = reportSender.SendCommand(targetDevMouse, request, response, "SetFeature", 3, timeout, 3, false);

            // If the mouse read fails, the wait text is cleared and the buttons are restored, so
            // pairing can be tried again.
            if(returnResult)
            {

                Array.Clear(request, 0, request.Length);
                request[3] = 0x01;     //RX dev id
                request[4] = 0x04;
                request[6] = 0x0A;
                for (int i = 0; i < 4; i++)
                {
                    request[7 + i] = response[7 + i];
                }
                Array.Clear(response, 0, response.Length);
                // SpinUntil with a predicate that is always false just waits the full 50 ms. This
                // gives short gaps between the mouse read, the ID write and the reset.
                SpinWait.SpinUntil(() => false, 50);
                bool isIDWritten = reportSender.SendCommand(target4KDongle, request, response, "SetFeature", 3, timeout, 3, false);

                // Plug events are ignored from here until the dongle is back. The reset's own
                // removal and arrival therefore do not call DeviceArrive in the middle of pairing.
                isPairEnable = false;

                SpinWait.SpinUntil(() => false, 50);


                Array.Clear(request, 0, request.Length);
                Array.Clear(response, 0, request.Length);
                request[3] = 0x01;     //RX dev id
                request[4] = 0x02;
                request[7] = 0xC0;     //CMD_RESET
                // The reset's send result is overwritten without being checked. Success is judged
                // by the dongle reappearing in the HID list.
                returnResult = reportSender.SendCommand(target4KDongle, request, response, "SetFeature", 1, timeout, 1, false);

                // Polls the HID list with one scan per pass until the dongle reappears, then waits
                // 500 ms more. After 100 s it gives up, leaving target4KDongle null so the
                // completion text stays empty.
                target4KDongle = null;
                var sw = new Stopwatch();
                sw.Start();
                while (target4KDongle == null)
                {
                    target4KDongle = GetTargetDev(vid4KDongle.ToUpper(), pid4KDongle.ToUpper());
                    if (target4KDongle != null)
                    {
                        SpinWait.SpinUntil(() => false, 500);
                        break;
                    }
                    else
                    {
                        if(sw.ElapsedMilliseconds > 100000)
                        {
                            break;
                        }
                    }
                }

                isPairEnable = true;
                // Complete is shown only if the dongle took the ID and came back.
                ucPairItem8KDongleAndMouse.lbPairStatus.Text = isIDWritten && target4KDongle != null ? Lang.IniLanguageData.getInstance().strPairComplete : "";
                ucPairItem8KDongleAndMouse.lbPairStatus.Refresh();
            }
            else
            {
                ucPairItem8KDongleAndMouse.lbPairStatus.Text = "";
            }

            // Reached on both paths. The saved update states come back and the pair button is
            // re-enabled either way.
            ucUpdateItemMouse.btnUpdater.Enabled = isMouseUpdateEnable;
            ucUpdateItem4KDongle.btnUpdater.Enabled = is4KDongleUpdateEnable;
            ucPairItem8KDongleAndMouse.btnPair.Enabled = true;
        }

        /// <summary>
        /// Prints each descendant's name and sets its non-public DoubleBuffered property through
        /// reflection, depth first.
        /// </summary>
        public static void TraverseControls(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                Console.WriteLine(control.Name);
                if (control.HasChildren)
                {
                    TraverseControls(control);
                }
                control.GetType().GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(control, true, null);
            }
        }

        // 设置双缓冲
        public static void SetDoubleBuffer(Control parent)
        {
            // The root control is handled first, then every descendant through TraverseControls.
            parent.GetType().GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(parent, true, null);
            TraverseControls(parent);
        }

        /// <summary>
        /// Called for both arrivals and removals with four-digit hex VID and PID. The body runs on
        /// the UI thread through Invoke, which blocks the caller until it finishes. Each panel
        /// whose field VID and PID match is re-read with its result text cleared, so a removal
        /// shows the disconnected message. Panels sharing a VID and PID are all refreshed.
        /// </summary>
        public void DeviceArrive(string vid, string pid)
        {
            this.Invoke(new MethodInvoker(delegate
            {
                if (vid.ToUpper() == hidDeviceVIDMouse.ToUpper() && pid.ToUpper() == hidDevicePIDMouse.ToUpper())
                {
                    string fwVerMouse = "";
                    bool isMouseUpdateEnable = false;
                    ucUpdateItemMouse.lbResult.Text = "";
                    GetFw(ucUpdateItemMouse.btnGetFWVer, ref fwVerMouse, ref isMouseUpdateEnable, true, true);
                }

                if (vid.ToUpper() == hidDeviceVID4KReceiver.ToUpper() && pid.ToUpper() == hidDevicePID4KReceiver.ToUpper())
                {
                    string fwVer4KReceiver = "";
                    bool is4KDongleUpdateEnable = false;
                    ucUpdateItem4KDongle.lbResult.Text = "";
                    GetFw(ucUpdateItem4KDongle.btnGetFWVer, ref fwVer4KReceiver, ref is4KDongleUpdateEnable, true, true);
                }

                if (vid.ToUpper() == hidDeviceReceiverVID.ToUpper() && pid.ToUpper() == hidDeviceReceiverPID.ToUpper())
                {
                    string fwVerReceiver = "";
                    bool isReceiverUpdateEnable = false;
                    ucUpdateItem1KReceiver.lbResult.Text = "";
                    GetFw(ucUpdateItem1KReceiver.btnGetFWVer, ref fwVerReceiver, ref isReceiverUpdateEnable, true, true);
                }

            }));
        }

        /// <summary>
        /// Ignored during pairing and while the updater check is true, so the re-enumerations
        /// during an update or pairing do not reset the panels.
        /// </summary>
        private void OnDeviceNotifyEvent(object sender, DeviceNotifyEventArgs e)
        {
            if (!isPairEnable)
                return;

            bool isUpdaterRunning = ThreadTool.ThreadUtils.ThreadExitis("FirmwareUpdate", false, false);
            if (isUpdaterRunning)
                return;
            if (e.EventType == EventType.DeviceArrival)
            {
                // Setting isDevArrive makes GetTargetDev retry for up to 8 s while this arrival is
                // read. The 500 ms sleep also gives the new device time before any read is
                // attempted.
                isDevArrive = true;
                Thread.Sleep(500);
                DeviceArrive(e.Device.IdVendor.ToString("X4"), e.Device.IdProduct.ToString("X4"));
                isDevArrive = false;
            }

            else // Assume EventType.DeviceRemoveComplete
            {
                // A removal needs no retry, so single-scan mode is forced before the refresh.
                isDevArrive = false;
                DeviceArrive(e.Device.IdVendor.ToString("X4"), e.Device.IdProduct.ToString("X4"));
            }

            // The pair button state is recomputed after every handled event from the refreshed
            // messages.
            bool mouseMsgHasDigit = System.Text.RegularExpressions.Regex.IsMatch(ucUpdateItemMouse.lbUpdateMsg.Text, @"\d");
            bool dongleMsgHasDigit = System.Text.RegularExpressions.Regex.IsMatch(ucUpdateItem4KDongle.lbUpdateMsg.Text, @"\d");
            if (mouseMsgHasDigit && dongleMsgHasDigit)
            {
                ucPairItem8KDongleAndMouse.btnPair.Enabled = true;
            }
            else
            {
                ucPairItem8KDongleAndMouse.btnPair.Enabled = false;
            }
        }


        /// <summary>
        /// Progress callback for the 1K updater, applied synchronously on the UI thread through
        /// Invoke. A value of 100 is capped at 99, so only ReportPassReceiver shows 100 and marks
        /// success. stopWatchLastPer restarts only when the percent changes, which lets
        /// CheckLastPer measure how long progress has been still.
        /// </summary>
        public void ReportPerReceiver(int per)
        {
            this.Invoke(new MethodInvoker(delegate
            {
                if (per == 100)
                {
                    per = 99;
                }
                ucUpdateItem1KReceiver.lbPer.Text = string.Format("{0}%", per);
                ucUpdateItem1KReceiver.lbUpdateMsg.Refresh();
                ucUpdateItem1KReceiver.lbPer.Refresh();
                ucUpdateItem1KReceiver.progressBarupdate.Value = per;
                ucUpdateItem1KReceiver.progressBarupdate.Refresh();

                if (nLastPer != per)
                {
                    stopWatchLastPer.Restart();
                }
                nLastPer = per;
            }));
        }

        /// <summary>
        /// Pass callback: fills the bar and sets status bit 1, which the polling completion loop
        /// sees on its next pass. BeginInvoke queues the change without blocking the caller.
        /// </summary>
        public void ReportPassReceiver()
        {
            this.BeginInvoke(new MethodInvoker(delegate
            {
                ucUpdateItem1KReceiver.progressBarupdate.Value = 100;
                ucUpdateItem1KReceiver.progressBarupdate.Refresh();
                nReceiverStatus |= 1;

            }));
        }

        /// <summary>
        /// Maps a percent for single-MCU devices through a status value. With nStatus 1, a per of
        /// 60 becomes 30 and stays there, while 90 halves to 45, which is over 40, so 90 is
        /// restored and returned. With nStatus 0, 30 becomes 50 + 15 = 65, while any value over 40
        /// is returned unchanged. Changes to nStatus stay local, and for other MCU counts per is
        /// unchanged.
        /// </summary>
        public void SetOnePer(int mcuCount, int nStatus, ref int per)
        {
            if (mcuCount == 1)
            {
                if (nStatus == 1)
                {
                    per = per / 2;
                    Console.WriteLine("nStatus" + nStatus.ToString() + " per" + per.ToString());
                    if (per > 40)
                    {
                        nStatus = 0;
                        per = per * 2;
                    }
                }

                if (nStatus == 0)
                {
                    if (per > 40) return;
                    nStatus = -1;
                }

                if (nStatus == -1)
                {
                    Console.WriteLine("nStatus" + nStatus.ToString() + " per" + per.ToString());
                    per = 50 + per / 2;
                }
            }
            else if (mcuCount == 2)
            {
               
            }
        }

        /// <summary>
        /// Per-MCU progress for the mouse, with a 1-based index of at most 4. The slot gets the
        /// capped percent, and the bar shows the integer average of all PerListMouse slots: two
        /// slots holding 80 and 0 show 40. Slots exist only up to mcuCount × 2, as set by GetFw.
        /// </summary>
        public void ReportPerMcuMouse(int per, int index)
        {
            if (index < 1 || index > 4)
                return;
            Console.WriteLine(per.ToString() + " " + index.ToString());

            this.BeginInvoke(new MethodInvoker(delegate
            {
                if (per == 100)
                {
                    per = 99;
                }

                PerListMouse[index - 1] = per;
                int sum = PerListMouse.Sum();
                per = sum / PerListMouse.Length;


                ucUpdateItemMouse.lbPer.Text = string.Format("{0}%", per);
                ucUpdateItemMouse.lbUpdateMsg.Refresh();
                ucUpdateItemMouse.lbPer.Refresh();
                ucUpdateItemMouse.progressBarupdate.Value = per;
                ucUpdateItemMouse.progressBarupdate.Refresh();

                if (nLastPer != per)
                {
                    stopWatchLastPer.Restart();
                }
                nLastPer = per;
            }));
        }

        public void ReportPerMouse(int per)
        {
        }

        /// <summary>
        /// Mouse pass callback: fills the bar and sets bit 1 of nMouseStatus without blocking the
        /// caller.
        /// </summary>
        public void ReportPassMouse()
        {
            this.BeginInvoke(new MethodInvoker(delegate
            {
                ucUpdateItemMouse.progressBarupdate.Value = 100;
                ucUpdateItemMouse.progressBarupdate.Refresh();
                nMouseStatus |= 1;
            }));
        }

        /// <summary>
        /// Same averaging for the 4K receiver over PerList4KReceiver, also restarting the stall
        /// stopwatch on any change.
        /// </summary>
        public void ReportPerMcu4KReceiver(int per, int index)
        {
            if (index < 1 || index > 4)
                return;

            this.BeginInvoke(new MethodInvoker(delegate
            {
                Console.WriteLine(per.ToString());

                if (per == 100)
                {
                    per = 99;
                }

                PerList4KReceiver[index - 1] = per;
                int sum = PerList4KReceiver.Sum();
                per = sum / PerList4KReceiver.Length;

                Console.WriteLine(per.ToString() + " " + index.ToString());

                ucUpdateItem4KDongle.lbPer.Text = string.Format("{0}%", per);
                ucUpdateItem4KDongle.lbPer.Refresh();
                ucUpdateItem4KDongle.progressBarupdate.Value = per;
                ucUpdateItem4KDongle.progressBarupdate.Refresh();

                if (nLastPer != per)
                {
                    stopWatchLastPer.Restart();
                }
                nLastPer = per;
            }));
        }

        public void ReportPer4KReceiver(int per)
        {
        }

        /// <summary>
        /// 4K pass callback: fills the bar and sets bit 1 of n4KReceiverStatus.
        /// </summary>
        public void ReportPass4KReceiver()
        {
            this.BeginInvoke(new MethodInvoker(delegate
            {
                ucUpdateItem4KDongle.progressBarupdate.Value = 100;
                ucUpdateItem4KDongle.progressBarupdate.Refresh();
                n4KReceiverStatus |= 1;
            }));
        }

        /// <summary>
        /// Re-reads the receiver first and starts nothing if it is absent or already at the
        /// expected version. Otherwise every update and version button is disabled, because all
        /// updates share nLastPer, bVerify, stopWatchLastPer and the single updater load. The
        /// status and progress fields are reset before the worker starts.
        /// </summary>
        private void btnReceiverUpdater_Click(object sender, EventArgs e)
        {
            string strFW = "";
            bool bNeedUpdate = false;
            GetFw(ucUpdateItem1KReceiver.btnGetFWVer, ref strFW, ref bNeedUpdate, false, true);
            if (!bNeedUpdate)
                return;

            ucUpdateItem1KReceiver.pgPanel.Visible = true;
            ThreadTool.ThreadUtils.ThreadExitis("DriverCore", true, false);
            ucUpdateItem1KReceiver.btnGetFWVer.Enabled = false;
            ucUpdateItem4KDongle.btnGetFWVer.Enabled = false;
            ucUpdateItemMouse.btnGetFWVer.Enabled = false;
            ucUpdateItem1KReceiver.btnUpdater.Enabled = false;
            ucUpdateItemMouse.btnUpdater.Enabled = false;
            ucUpdateItem4KDongle.btnUpdater.Enabled = false;

            if (Lang.IniLanguageData.getInstance().strLanguage == "CN")
                ucUpdateItem1KReceiver.lbResult.Text = "升级中...请稍等...";
            else
                ucUpdateItem1KReceiver.lbResult.Text = "Updating...Please wait.";
            ucUpdateItem1KReceiver.lbPer.Text = "";
            ucUpdateItem1KReceiver.lbPer.Refresh();
            nReceiverStatus = 0;

            nLastPer = 0;
            bVerify = false;
            ucUpdateItem1KReceiver.progressBarupdate.Value = nLastPer;
            ucUpdateItem1KReceiver.progressBarupdate.Refresh();

            // IsBusy prevents a second start while a previous run's DoWork is still going.
            if (!ThreadReceiverworker.IsBusy)
            {
                ThreadReceiverworker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the worker thread. It loads the updater executable, then every 200 ms checks the
        /// "FirmwareUpdate" state and, when that is true, probes local port 8124. It gives up after
        /// 60 s, although a single probe can block for up to 30 s. The update runs on a new thread,
        /// so this method returns while flashing continues and RunWorkerCompleted does the waiting.
        /// </summary>
        private void ThreadReceiverworker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!File.Exists(strAppReceiver))
            {
                MessageBox.Show("Receiver Updater not found");
                return;
            }

            CXVIUpdaterDLL.melradex_load_updater(strAppReceiver);
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            bool bRet = false;
            while (true)
            {
                bRet = ThreadUtils.ThreadExitis("FirmwareUpdate", false, false);
                if(bRet)
                {
                    int port = 8124;
                    string host = "127.0.0.1";
                    bool isOpen = IsPortOpen(host, port, 30000);
                    if (isOpen)
                    {
                        Console.WriteLine("Port {0} is open on {1}", port, host);
                    }
                    else
                    {
                        Console.WriteLine("Port {0} is closed or unreachable on {1}", port, host);
                    }
                    if (isOpen)
                    {
                        break;
                    }
                }
                

                Thread.Sleep(200);
                System.Windows.Forms.Application.DoEvents();

                if (stopWatch.ElapsedMilliseconds > 60000)
                {
                    stopWatch.Stop();
                    break;
                }
            }

            // bRet keeps the last check result. A timeout with the updater seen but the port never
            // open therefore still goes on to the start step.
            if (!bRet)
            {
                MessageBox.Show("Receiver Updater not load");
                return;
            }
            // One second of settling time before the start; the mouse and 4K paths wait two
            // seconds.
            Thread.Sleep(1000);
            Thread thread1 = new Thread(ReceiverThread);
            thread1.Start();
            this.BeginInvoke(new MethodInvoker(delegate
            {
            }));
        }

        /// <summary>
        /// Starts the update with the receiver's percent and pass callbacks; those callbacks
        /// marshal to the UI thread themselves.
        /// </summary>
        public void ReceiverThread()
        {
            CXVIUpdaterDLL.melradex_start_updater(new CXVIUpdaterDLL.ReportPercentCallbackFn(ReportPerReceiver),
                new CXVIUpdaterDLL.ReportPassCallbackFn(ReportPassReceiver));
        }

        /// <summary>
        /// Returns true when waiting should stop. A stall counts when per equals nLastPer and the
        /// stopwatch shows over 10 s at 1–98 % or over 15 s at 99 %; 0 % never counts. For example,
        /// 37 % held for 12 s turns status 0 into 2 and returns true. A status already at 2 or
        /// more, as set on closing, also returns true. The bit is set on the local copy only, so
        /// callers act on the return value.
        /// </summary>
        public bool CheckLastPer(int nStatus,int per)
        {
            if (nLastPer == per)
            {
                if (stopWatchLastPer.ElapsedMilliseconds > 10000 && nLastPer > 0 && nLastPer <99)
                {
                    nStatus |= 2;
                }
                else if (stopWatchLastPer.ElapsedMilliseconds > 15000 && nLastPer == 99)
                {
                    nStatus |= 2;
                }
            }

            // Passing 50 % marks the update as under way, which turns off the 20 s and 25 s "never
            // started" exits in the completion loops.
            if (per > 50)
            {
                bVerify = true;
            }
            return nStatus >= 2;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns and polls every 200 ms. DoEvents keeps
        /// messages pumping so the BeginInvoke'd callbacks can advance the bar. It stops on a stall
        /// or closing, on success (status exactly 1), after 20 s with the bar at 0 and no verify,
        /// or after nTimeout seconds from the language data. If DoWork returned early, the 20 s
        /// exit ends the wait.
        /// </summary>
        private void ThreadReceiverworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            bool bNeedStop = false;

            while (true)
            {
                bNeedStop = CheckLastPer(nReceiverStatus, ucUpdateItem1KReceiver.progressBarupdate.Value);
                if (bNeedStop)
                    break;
                if (nReceiverStatus == 1)
                    break;

                if (stopWatch.ElapsedMilliseconds > 20000 && ucUpdateItem1KReceiver.progressBarupdate.Value == 0 && !bVerify)
                {
                    break;
                }
                if (stopWatch.ElapsedMilliseconds > Lang.IniLanguageData.getInstance().nTimeout * 1000)
                {
                    break;
                }

                Thread.Sleep(200);
                System.Windows.Forms.Application.DoEvents();
            }

            // The updater is unloaded and its result fetched whatever the outcome. The result
            // value is not used; success is decided by the status field alone.
            CXVIUpdaterDLL.melradex_unload_updater();
            CXVIUpdaterDLL.melradex_get_result();

            // All update and version buttons are re-enabled before the final read; on success the
            // receiver's own Update is disabled again.
            ucUpdateItem1KReceiver.btnUpdater.Enabled = true;
            ucUpdateItemMouse.btnUpdater.Enabled = true;
            ucUpdateItem4KDongle.btnUpdater.Enabled = true;
            ucUpdateItem1KReceiver.btnGetFWVer.Enabled = true;
            ucUpdateItem4KDongle.btnGetFWVer.Enabled = true;
            ucUpdateItemMouse.btnGetFWVer.Enabled = true;

            string strFW = "";
            bool bNeedUpdate = false;
            // A status of 3 (pass plus closing) takes the failure path, like any value other than
            // 1.
            if (nReceiverStatus == 1)
            {
                GetFw(ucUpdateItem1KReceiver.btnGetFWVer, ref strFW, ref bNeedUpdate, true, true);
                if (Lang.IniLanguageData.getInstance().strLanguage == "CN")
                {
                    ucUpdateItem1KReceiver.lbResult.Text = "升级完成";
                    ucUpdateItem1KReceiver.lbPer.Text = "";
                    ucUpdateItem1KReceiver.lbPer.Visible = false;
                    ucUpdateItem1KReceiver.btnUpdater.Enabled = false;

                }
                else
                {
                    ucUpdateItem1KReceiver.lbResult.Text = strUpdateCompleteText;
                    ucUpdateItem1KReceiver.lbPer.Text = "";
                    ucUpdateItem1KReceiver.lbPer.Visible = false;
                    ucUpdateItem1KReceiver.btnUpdater.Enabled = false;
                }
                ucUpdateItem1KReceiver.lbResult.Refresh();
                ucUpdateItem1KReceiver.lbUpdateMsg.Refresh();
            }
            else
            {
                // The failure text replaces the version line in red; GetFw resets the color to
                // gray on the next read.
                ucUpdateItem1KReceiver.lbUpdateMsg.ForeColor = Color.Red;
                if (Lang.IniLanguageData.getInstance().strLanguage == "CN")
                {
                    ucUpdateItem1KReceiver.lbUpdateMsg.Text = "升级失败,请拔插产品USB线重试";
                }
                else
                {
                    ucUpdateItem1KReceiver.lbUpdateMsg.Text = "update fail,please unplug usb cable.";
                }
                ucUpdateItem1KReceiver.lbResult.Text = "";
                ucUpdateItem1KReceiver.lbResult.Refresh();
            }
        }

        private void ThreadReceiverworker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Same start sequence as the receiver path, using strAppMouse, then a two-second pause
        /// before MouseThread starts.
        /// </summary>
        private void ThreadMouseworker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!File.Exists(strAppMouse))
            {
                MessageBox.Show("Device Updater not found");
                return;
            }

            CXVIUpdaterDLL.melradex_load_updater(strAppMouse);
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            bool bRet = false;
            while (true)
            {
                bRet = ThreadUtils.ThreadExitis("FirmwareUpdate", false, false);
                if (bRet)
                {
                    int port = 8124;
                    string host = "127.0.0.1";
                    bool isOpen = IsPortOpen(host, port, 30000);
                    if (isOpen)
                    {
                        Console.WriteLine("Port {0} is open on {1}", port, host);
                    }
                    else
                    {
                        Console.WriteLine("Port {0} is closed or unreachable on {1}", port, host);
                    }
                    if (isOpen)
                    {
                        break;
                    }
                }


                Thread.Sleep(200);
                System.Windows.Forms.Application.DoEvents();

                if (stopWatch.ElapsedMilliseconds > 60000)
                {
                    stopWatch.Stop();
                    break;
                }
            }

            if (!bRet)
            {
                MessageBox.Show("Device Updater not load");
                return;
            }
            Thread.Sleep(2000);
            Thread thread1 = new Thread(MouseThread);
            thread1.Start();

            this.BeginInvoke(new MethodInvoker(delegate
            {
            }));
        }

        /// <summary>
        /// Uses the start variant with a per-MCU callback. ReportPerMouse has no body, so visible
        /// progress comes only through ReportPerMcuMouse.
        /// </summary>
        public void MouseThread()
        {
            CXVIUpdaterDLL.melradex_start_updater_plus(new CXVIUpdaterDLL.ReportPercentCallbackFn(ReportPerMouse),
                new CXVIUpdaterDLL.ReportPassCallbackFn(ReportPassMouse),
                new CXVIUpdaterDLL.ReportPerMcuCallbackFn(ReportPerMcuMouse)
                );
        }

        /// <summary>
        /// Same polling as the receiver path, with a 25 s never-started limit and a fixed 180 s cap
        /// instead of nTimeout.
        /// </summary>
        private void ThreadMouseworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            bool bNeedStop = false;
            while (true)
            {
                bNeedStop = CheckLastPer(nMouseStatus, ucUpdateItemMouse.progressBarupdate.Value);
                if (bNeedStop)
                    break;
                if (nMouseStatus == 1)
                    break;

                Thread.Sleep(200);
                System.Windows.Forms.Application.DoEvents();

                if (stopWatch.ElapsedMilliseconds > 25000 && ucUpdateItemMouse.progressBarupdate.Value == 0 && !bVerify)
                {
                    break;
                }
                

                if (stopWatch.ElapsedMilliseconds > 180000)
                {
                    break;
                }
            }

            CXVIUpdaterDLL.melradex_unload_updater();
            CXVIUpdaterDLL.melradex_get_result();


            // The version buttons and the mouse and 1K Update buttons are re-enabled. The 4K
            // Update button is set from a fresh read of the dongle instead.
            ucUpdateItem1KReceiver.btnGetFWVer.Enabled = true;
            ucUpdateItem4KDongle.btnGetFWVer.Enabled = true;
            ucUpdateItemMouse.btnGetFWVer.Enabled = true;
            ucUpdateItemMouse.btnUpdater.Enabled = true;
            ucUpdateItem1KReceiver.btnUpdater.Enabled = true;

            string strFW = "";
            bool bNeedUpdate = false;
            ucUpdateItem4KDongle.lbResult.Text = "";
            GetFw(ucUpdateItem4KDongle.btnGetFWVer, ref strFW, ref bNeedUpdate, true, true);
            ucUpdateItem4KDongle.btnUpdater.Enabled = bNeedUpdate;

            if (nMouseStatus == 1)
            {
                // bNeedUpdate from the dongle read serves only as scratch here and is overwritten
                // by this read.
                GetFw(ucUpdateItemMouse.btnGetFWVer, ref strFW, ref bNeedUpdate, true, true);
                if (Lang.IniLanguageData.getInstance().strLanguage == "CN")
                {
                    ucUpdateItemMouse.lbResult.Text = "升级完成";
                    ucUpdateItemMouse.lbPer.Text = "";
                    ucUpdateItemMouse.lbPer.Visible = false;
                    ucUpdateItemMouse.btnUpdater.Enabled = false;

                }
                else
                {
                    ucUpdateItemMouse.lbResult.Text = strUpdateCompleteText;
                    ucUpdateItemMouse.lbPer.Text = "";
                    ucUpdateItemMouse.lbPer.Visible = false;
                    ucUpdateItemMouse.btnUpdater.Enabled = false;
                }
                ucUpdateItemMouse.lbResult.Refresh();
                ucUpdateItemMouse.lbUpdateMsg.Refresh();
            }
            else
            {
                ucUpdateItemMouse.lbUpdateMsg.ForeColor = Color.Red;
                if (Lang.IniLanguageData.getInstance().strLanguage == "CN")
                {
                    ucUpdateItemMouse.lbUpdateMsg.Text = "升级失败,请拔插产品USB线重试";
                }
                else
                {
                    ucUpdateItemMouse.lbUpdateMsg.Text = "update fail,please unplug usb cable.";
                }
                ucUpdateItemMouse.lbResult.Text = "";
                ucUpdateItemMouse.lbResult.Refresh();
            }

            bool mouseMsgHasDigit = System.Text.RegularExpressions.Regex.IsMatch(ucUpdateItemMouse.lbUpdateMsg.Text, @"\d");
            bool dongleMsgHasDigit = System.Text.RegularExpressions.Regex.IsMatch(ucUpdateItem4KDongle.lbUpdateMsg.Text, @"\d");
            if (mouseMsgHasDigit && dongleMsgHasDigit)
            {
                ucPairItem8KDongleAndMouse.btnPair.Enabled = true;
            }
            else
            {
                ucPairItem8KDongleAndMouse.btnPair.Enabled = false;
            }
        }

        /// <summary>
        /// Same start sequence as the receiver button, but the pair button is disabled too.
        /// CheckLastPer and the per-MCU averaging depend on the nLastPer and bVerify values reset
        /// here and on the slot arrays that GetFw just recreated.
        /// </summary>
        private void btnMouseUpdater_Click(object sender, EventArgs e)
        {
            string strFW = "";
            bool bNeedUpdate = false;
            GetFw(ucUpdateItemMouse.btnGetFWVer, ref strFW, ref bNeedUpdate, false, true);
            if (!bNeedUpdate)
                return;

            ucUpdateItemMouse.pgPanel.Visible = true;
            ThreadTool.ThreadUtils.ThreadExitis("DriverCore", true, false);
            ucUpdateItem1KReceiver.btnGetFWVer.Enabled = false;
            ucUpdateItem4KDongle.btnGetFWVer.Enabled = false;
            ucUpdateItemMouse.btnGetFWVer.Enabled = false;
            ucUpdateItemMouse.btnUpdater.Enabled = false;
            ucUpdateItem1KReceiver.btnUpdater.Enabled = false;
            ucUpdateItem4KDongle.btnUpdater.Enabled = false;
            ucPairItem8KDongleAndMouse.btnPair.Enabled = false;

            if (Lang.IniLanguageData.getInstance().strLanguage == "CN")
                ucUpdateItemMouse.lbResult.Text = "升级中...请稍等...";
            else
                ucUpdateItemMouse.lbResult.Text = "Updating...Please wait.";
            ucUpdateItemMouse.lbPer.Text = "";
            ucUpdateItemMouse.lbPer.Refresh();
            nMouseStatus = 0;

            nLastPer = 0;
            bVerify = false;
            ucUpdateItemMouse.progressBarupdate.Value = nLastPer;
            ucUpdateItemMouse.progressBarupdate.Refresh();

            if (!ThreadMouseworker.IsBusy)
            {
                ThreadMouseworker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Returns true when a TCP connection to host:port completes within timeoutMs. After
        /// connecting, it writes "END" as UTF-8 and reads one reply of up to 1024 bytes, only to
        /// log it; that read waits until the peer sends data or closes. Any exception, including a
        /// refused connection, gives false, and the TcpClient is disposed on every path.
        /// </summary>
        private static bool IsPortOpen(string host, int port, int timeoutMs)
        {
            using (var client = new TcpClient())
            {
                try
                {
                    IAsyncResult result = client.BeginConnect(host, port, null, null);
                    // WaitOne bounds only the connect; a connect that is still pending at the
                    // timeout gives false.
                    bool success = result.AsyncWaitHandle.WaitOne(timeoutMs, true);

                    if (success)
                    {
                        using (var stream = client.GetStream())
                        {
                            // 发送自定义通讯数据 "END"
                            string messageToSend = "END";
                            byte[] dataToSend = System.Text.Encoding.UTF8.GetBytes(messageToSend);
                            stream.Write(dataToSend, 0, dataToSend.Length);
                            Console.WriteLine($"已发送: {messageToSend}");

                            // 接收服务器响应
                            byte[] buffer = new byte[1024];
                            int bytesRead = stream.Read(buffer, 0, buffer.Length);
                            string response = System.Text.Encoding.UTF8.GetString(buffer, 0, bytesRead);
                            Console.WriteLine($"服务器响应: {response}");
                        }
                        return true;
                    }

                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Same sequence as the other workers, but the path is rebuilt from strConfigFold and the
        /// 4K updater name rather than taken from strApp4KReceiver.
        /// </summary>
        private void Thread4KReceiverworker_DoWork(object sender, DoWorkEventArgs e)
        {

            if (!File.Exists(strConfigFold + Lang.IniLanguageData.getInstance().strUpdater4KDongle))
            {
                MessageBox.Show("Updater not found");
                return;
            }

            CXVIUpdaterDLL.melradex_load_updater(strConfigFold + Lang.IniLanguageData.getInstance().strUpdater4KDongle);
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            bool bRet = false;
            while (true)
            {
                bRet = ThreadUtils.ThreadExitis("FirmwareUpdate", false, false);
                if (bRet)
                {
                    int port = 8124;
                    string host = "127.0.0.1";
                    bool isOpen = IsPortOpen(host, port, 30000);
                    if (isOpen)
                    {
                        Console.WriteLine("Port {0} is open on {1}", port, host);
                    }
                    else
                    {
                        Console.WriteLine("Port {0} is closed or unreachable on {1}", port, host);
                    }
                    if (isOpen)
                    {
                        break;
                    }
                }


                Thread.Sleep(200);
                System.Windows.Forms.Application.DoEvents();

                if (stopWatch.ElapsedMilliseconds > 60000)
                {
                    stopWatch.Stop();
                    break;
                }
            }

            if (!bRet)
            {
                MessageBox.Show("Updater not load");
                return;
            }

            Thread.Sleep(2000);
            Thread thread1 = new Thread(_4KReceiverThread);
            thread1.Start();

            this.BeginInvoke(new MethodInvoker(delegate
            {
            }));
        }

        /// <summary>
        /// Mirrors the mouse completion: a 20 s never-started limit, a 180 s cap, a mouse re-read
        /// to set its Update button, and the pair-button test at the end.
        /// </summary>
        private void Thread4KReceiverworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            bool bNeedStop = false;
            while (true)
            {
                bNeedStop = CheckLastPer(n4KReceiverStatus,ucUpdateItem4KDongle.progressBarupdate.Value);
                if (bNeedStop)
                    break;
                if (n4KReceiverStatus == 1)
                    break;

                Thread.Sleep(200);
                System.Windows.Forms.Application.DoEvents();

                if (stopWatch.ElapsedMilliseconds > 20000 && ucUpdateItem4KDongle.progressBarupdate.Value == 0 && !bVerify)
                {
                    break;
                }

                if (stopWatch.ElapsedMilliseconds > 180000)
                {
                    break;
                }
            }
            CXVIUpdaterDLL.melradex_unload_updater();
            CXVIUpdaterDLL.melradex_get_result();


            ucUpdateItem1KReceiver.btnGetFWVer.Enabled = true;
            ucUpdateItem4KDongle.btnGetFWVer.Enabled = true;
            ucUpdateItemMouse.btnGetFWVer.Enabled = true;
            ucUpdateItem4KDongle.btnUpdater.Enabled = true;
            ucUpdateItem1KReceiver.btnUpdater.Enabled = true;

            string strFW = "";
            bool bNeedUpdate = false;
            ucUpdateItemMouse.lbResult.Text = "";
            GetFw(ucUpdateItemMouse.btnGetFWVer, ref strFW, ref bNeedUpdate, true, true);
            ucUpdateItemMouse.btnUpdater.Enabled = bNeedUpdate;

            if (n4KReceiverStatus == 1)
            {
                GetFw(ucUpdateItem4KDongle.btnGetFWVer, ref strFW, ref bNeedUpdate, true, true);
                if (Lang.IniLanguageData.getInstance().strLanguage == "CN")
                {
                    ucUpdateItem4KDongle.lbResult.Text = "升级完成";
                    ucUpdateItem4KDongle.lbPer.Text = "";
                    ucUpdateItem4KDongle.lbPer.Visible = false;
                    ucUpdateItem4KDongle.btnUpdater.Enabled = false;

                }
                else
                {
                    ucUpdateItem4KDongle.lbResult.Text = strUpdateCompleteText;
                    ucUpdateItem4KDongle.lbPer.Text = "";
                    ucUpdateItem4KDongle.lbPer.Visible = false;
                    ucUpdateItem4KDongle.btnUpdater.Enabled = false;
                }
                ucUpdateItem4KDongle.lbResult.Refresh();
                ucUpdateItem4KDongle.lbUpdateMsg.Refresh();
            }
            else
            {
                ucUpdateItem4KDongle.lbUpdateMsg.ForeColor = Color.Red;
                if (Lang.IniLanguageData.getInstance().strLanguage == "CN")
                {
                    ucUpdateItem4KDongle.lbUpdateMsg.Text = "升级失败,请拔插产品USB线重试";
                }
                else
                {
                    ucUpdateItem4KDongle.lbUpdateMsg.Text = "update fail,please unplug usb cable.";
                }
                ucUpdateItem4KDongle.lbResult.Text = "";
                ucUpdateItem4KDongle.lbResult.Refresh();
            }

            bool mouseMsgHasDigit = System.Text.RegularExpressions.Regex.IsMatch(ucUpdateItemMouse.lbUpdateMsg.Text, @"\d");
            bool dongleMsgHasDigit = System.Text.RegularExpressions.Regex.IsMatch(ucUpdateItem4KDongle.lbUpdateMsg.Text, @"\d");
            if (mouseMsgHasDigit && dongleMsgHasDigit)
            {
                ucPairItem8KDongleAndMouse.btnPair.Enabled = true;
            }
            else
            {
                ucPairItem8KDongleAndMouse.btnPair.Enabled = false;
            }
        }

        /// <summary>
        /// Starts the 4K update with the per-MCU callback. ReportPer4KReceiver has no body, so
        /// progress arrives through ReportPerMcu4KReceiver.
        /// </summary>
        public void _4KReceiverThread()
        {
            CXVIUpdaterDLL.melradex_start_updater_plus(new CXVIUpdaterDLL.ReportPercentCallbackFn(ReportPer4KReceiver),
                new CXVIUpdaterDLL.ReportPassCallbackFn(ReportPass4KReceiver),
                new CXVIUpdaterDLL.ReportPerMcuCallbackFn(ReportPerMcu4KReceiver)
                );
        }

        /// <summary>
        /// Same as the mouse button, for the 4K panel. n4KReceiverStatus is cleared so a bit left
        /// over from an earlier run cannot end the new wait early.
        /// </summary>
        private void b4KUpdater_Click(object sender, EventArgs e)
        {
            string strFW = "";
            bool bNeedUpdate = false;
            GetFw(ucUpdateItem4KDongle.btnGetFWVer, ref strFW, ref bNeedUpdate, false, true);
            if (!bNeedUpdate)
                return;

            ucUpdateItem4KDongle.pgPanel.Visible = true;
            ThreadTool.ThreadUtils.ThreadExitis("DriverCore", true, false);
            ucUpdateItem1KReceiver.btnGetFWVer.Enabled = false;
            ucUpdateItem4KDongle.btnGetFWVer.Enabled = false;
            ucUpdateItemMouse.btnGetFWVer.Enabled = false;
            ucUpdateItem4KDongle.btnUpdater.Enabled = false;
            ucUpdateItem1KReceiver.btnUpdater.Enabled = false;
            ucUpdateItemMouse.btnUpdater.Enabled = false;
            ucPairItem8KDongleAndMouse.btnPair.Enabled = false;

            if (Lang.IniLanguageData.getInstance().strLanguage == "CN")
                ucUpdateItem4KDongle.lbResult.Text = "升级中...请稍等...";
            else
                ucUpdateItem4KDongle.lbResult.Text = "Updating...Please wait.";
            ucUpdateItem4KDongle.lbPer.Text = "";
            ucUpdateItem4KDongle.lbPer.Refresh();
            n4KReceiverStatus = 0;

            nLastPer = 0;
            bVerify = false;
            ucUpdateItem4KDongle.progressBarupdate.Value = nLastPer;
            ucUpdateItem4KDongle.progressBarupdate.Refresh();

            if (!Thread4KReceiverworker.IsBusy)
            {
                Thread4KReceiverworker.RunWorkerAsync();
            }
        }

        private void Initial_Click(object sender, EventArgs e)
        {
            ThreadTool.ThreadUtils.ThreadExitis("FirmwareUpdate", true, false);
        }

        /// <summary>
        /// Sets bit 2 on every status, so any completion loop still polling gets true from
        /// CheckLastPer and stops.
        /// </summary>
        private void FormNewUI_FormClosing(object sender, FormClosingEventArgs e)
        {
            nReceiverStatus |= 2;
            n4KReceiverStatus |= 2;
            nMouseStatus |= 2;
            ThreadTool.ThreadUtils.ThreadExitis("FirmwareUpdate", true, false);
        }

        /// <summary>
        /// Ends the whole process, including the threads started for the updaters.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Maps the display name back to a language code. An unmatched name keeps the current
        /// language, but the UI is still rebuilt.
        /// </summary>
        private void comboxLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboxLanguage.SelectedItem == null)
                return;

            if (comboxLanguage.SelectedItem.ToString() == "English")
            {
                Lang.IniLanguageData.setInstance("EN");
            }
            else if(comboxLanguage.SelectedItem.ToString() == "中文")
            {
                Lang.IniLanguageData.setInstance("CN");
            }
            else if (comboxLanguage.SelectedItem.ToString() == "Japanese")
            {
                Lang.IniLanguageData.setInstance("JP");
            }
            else if (comboxLanguage.SelectedItem.ToString() == "Korean")
            {
                Lang.IniLanguageData.setInstance("KR");
            }
            ResetLanguage();
        }

        /// <summary>
        /// Detaches the selection handler while the items are rebuilt and the selection set,
        /// because setting SelectedItem would otherwise call comboxLanguage_SelectedIndexChanged
        /// again. A language outside the four leaves the list unchanged. After InitUI, the panel
        /// and title are hidden and Timer1_Tick shows them again about 88 ms later.
        /// </summary>
        public void ResetLanguage()
        {
            // InitUI overwrites this title with strTitle, and its mouse branch may rebuild it
            // again from the updater name.
            this.Text = Lang.IniLanguageData.getInstance().strTitle + "_v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            comboxLanguage.SelectedIndexChanged -= comboxLanguage_SelectedIndexChanged;
            if (Lang.IniLanguageData.getInstance().strLanguage == "CN")
            {
                comboxLanguage.Items.Clear();
                AddLanguageItem("EN");
                AddLanguageItem("CN");
                AddLanguageItem("JP");
                AddLanguageItem("KR");
                comboxLanguage.SelectedItem = "中文";
            }
            else if(Lang.IniLanguageData.getInstance().strLanguage == "EN")
            {
                comboxLanguage.Items.Clear();
                AddLanguageItem("EN");
                AddLanguageItem("CN");
                AddLanguageItem("JP");
                AddLanguageItem("KR");
                comboxLanguage.SelectedItem = "English";
            }
            else if (Lang.IniLanguageData.getInstance().strLanguage == "JP")
            {
                comboxLanguage.Items.Clear();
                AddLanguageItem("EN");
                AddLanguageItem("CN");
                AddLanguageItem("JP");
                AddLanguageItem("KR");
                comboxLanguage.SelectedItem = "Japanese";
            }
            else if (Lang.IniLanguageData.getInstance().strLanguage == "KR")
            {
                comboxLanguage.Items.Clear();
                AddLanguageItem("EN");
                AddLanguageItem("CN");
                AddLanguageItem("JP");
                AddLanguageItem("KR");
                comboxLanguage.SelectedItem = "Korean";
            }
            InitUI();
            flowLayoutPanel1.Visible = false;
            lbTitle.Visible = false;
            timer1.Enabled = true;
            timer1.Interval = 88;
            timer1.Start();

            comboxLanguage.SelectedIndexChanged += comboxLanguage_SelectedIndexChanged;
        }

        /// <summary>
        /// Returns the first local HID device whose max feature report length is 65 and whose VID
        /// and PID, as four-digit upper-case hex, equal the arguments; VendorID 0x1A2B gives
        /// "1A2B". Devices that throw while being queried are skipped, and empty vid or pid returns
        /// null at once. While isDevArrive is true, the scan repeats every 50 ms for up to 8 s;
        /// otherwise it runs once.
        /// </summary>
        public HidDevice GetTargetDev(string vid,string pid)
        {
            if (vid == "" || pid == "")
                return null;

            try
            {
                var sw = new Stopwatch();
                sw.Start();
                if(!isDevArrive)
                {
                    try
                    {
                        // The device list is fetched again on each pass, so devices that enumerate
                        // during the retry window are seen.
                        HidDevice[] hidDevices = DeviceList.Local.GetHidDevices().ToArray();
                        foreach (HidDevice device in hidDevices)
                        {
                            try
                            {
                                if (device.GetMaxFeatureReportLength() == 65)
                                {
                                    // info is written to the console only for the matching device.
                                    string info = string.Format("VID_0x{0}  PID_0x{1}  FW_0x{2}  MaxFeatureReportLength_{3}",
                                        device.VendorID.ToString("X4"), device.ProductID.ToString("X4"), device.ReleaseNumberBcd.ToString("X4"), device.GetMaxFeatureReportLength()
                                        );
                                    if (device.VendorID.ToString("X4") == vid.ToUpper() && device.ProductID.ToString("X4") == pid.ToUpper())
                                    {
                                        Console.WriteLine(info);
                                        return device;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }

                        }
                    }
                    catch (Exception)
                    {

                    }

                }
                else
                {
                    if (isDevArrive)
                    {
                        do
                        {
                            try
                            {
                                HidDevice[] hidDevices = DeviceList.Local.GetHidDevices().ToArray();
                                foreach (HidDevice device in hidDevices)
                                {
                                    try
                                    {
                                        if (device.GetMaxFeatureReportLength() == 65)
                                        {
                                            string info = string.Format("VID_0x{0}  PID_0x{1}  FW_0x{2}  MaxFeatureReportLength_{3}",
                                                device.VendorID.ToString("X4"), device.ProductID.ToString("X4"), device.ReleaseNumberBcd.ToString("X4"), device.GetMaxFeatureReportLength()
                                                );
                                            if (device.VendorID.ToString("X4") == vid.ToUpper() && device.ProductID.ToString("X4") == pid.ToUpper())
                                            {

                                                Console.WriteLine(info);

                                                return device;
                                            }
                                        }

                                    }
                                    catch (Exception)
                                    {
                                    }

                                }
                            }
                            catch (Exception)
                            {

                            }

                            Thread.Sleep(50);
                        } while (sw.ElapsedMilliseconds < 8000);

                    }
                }

                
            }
            catch (Exception)
            {

            }
            return null;
        }

        public string GetDeviceIDFWVersion(HidDevice targetDev, string targetFW, int mcuCount)
        {
            string strVer1 = "";
            string strVer2 = "";
            if (mcuCount == 1)
            {
                strVer1 = GetFWVersion(targetDev, 0);
                return strVer1;
            }
            else if (mcuCount == 2)
            {
                strVer1 = GetFWVersion(targetDev, 0);
                if (strVer1 != targetFW)
                    return strVer1;

                strVer2 = GetFWVersion(targetDev, 1);
                if (strVer2 != targetFW)
                    return strVer2;
            }

            strVer1 = GetFWVersion(targetDev, 0);

            return strVer1;

        }

        public string GetFWVersion(HidDevice targetDev, byte deviceID)
        {
            try
            {
                byte[] request = new byte[targetDev.GetMaxFeatureReportLength()];
                bool returnResult = false;
                byte[] response = new byte[targetDev.GetMaxFeatureReportLength()];
                int timeout = 200;

                request[3] = deviceID; // DEV_ID
                request[4] = 0x03;
                request[6] = 0x81; // VERSION_INQUIRE
                returnResult = reportSender.SendCommand(targetDev, request, response, "SetFeature", 1, timeout, 3, false);
                string strData = "";
                if (returnResult)
                {
                    strData = string.Format("{0:D2}.{1:D2}.{2:D2}.{3:D2}", response[7], response[8], response[9], response[10]);
                }
                return strData;
            }
            catch (Exception)
            {
                return "";
            }
        }

        private void Start_Click(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// While the updater is running, EN and CN users are asked to confirm closing. Cancel keeps
        /// the window open; otherwise Environment.Exit ends the program.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            bool isUpdaterRunning = ThreadTool.ThreadUtils.ThreadExitis("FirmwareUpdate", false, false);
            if (isUpdaterRunning)
            {
                if (Lang.IniLanguageData.getInstance().strLanguage == "EN")
                {
                    DialogResult mr = MessageBox.Show("close the app anyway?", "Tips", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (mr == DialogResult.OK)
                    {
                        ThreadTool.ThreadUtils.ThreadExitis("FirmwareUpdate", true, false);
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
                if(Lang.IniLanguageData.getInstance().strLanguage == "CN")
                {
                    DialogResult mr = MessageBox.Show("关闭软件?", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (mr == DialogResult.OK)
                    {
                        ThreadTool.ThreadUtils.ThreadExitis("FirmwareUpdate", true, false);
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
                
            }
            // Also reached when no prompt was shown, either because the updater check was false or
            // because the language is neither EN nor CN. Environment.Exit then ends every thread,
            // including the updater threads.
            if (!e.Cancel)
                Environment.Exit(0);
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
        }

        private void lbTitle_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// One-shot handler: shows the content that ResetLanguage hid and stops the timer.
        /// </summary>
        private void Timer1_Tick(object sender, EventArgs e)
        {
            flowLayoutPanel1.Visible = true;
            lbTitle.Visible = true;
            timer1.Stop();
            timer1.Enabled = false;
        }
    }
}
