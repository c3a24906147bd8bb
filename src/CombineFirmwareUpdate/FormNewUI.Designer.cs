using Sunny.UI;
using System.Windows.Forms;

namespace CombineFirmwareUpdate
{
    partial class FormNewUI
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            lbTitle = new UILabel();
            flowLayoutPanel1 = new FlowLayoutPanel();
            lbTips = new UILabel();
            lbSWVer = new UILabel();
            ThreadReceiverworker = new System.ComponentModel.BackgroundWorker();
            ThreadMouseworker = new System.ComponentModel.BackgroundWorker();
            Thread4KReceiverworker = new System.ComponentModel.BackgroundWorker();
            comboxLanguage = new UIComboBox();
            timer1 = new System.Windows.Forms.Timer(components);
            ucUpdateItemMouse = new UCUpdateItem();
            ucUpdateItem4KDongle = new UCUpdateItem();
            ucPairItem8KDongleAndMouse = new UCPairItem();
            ucUpdateItem1KReceiver = new UCUpdateItem();
            flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbTitle
            // 
            lbTitle.BackColor = System.Drawing.Color.Transparent;
            lbTitle.Font = new System.Drawing.Font("微软雅黑", 30F);
            lbTitle.ForeColor = System.Drawing.Color.Black;
            lbTitle.Location = new System.Drawing.Point(10, 65);
            lbTitle.Name = "lbTitle";
            lbTitle.Size = new System.Drawing.Size(709, 63);
            lbTitle.TabIndex = 0;
            lbTitle.Text = "Contoso Pro升级工具";
            lbTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            lbTitle.Click += lbTitle_Click;
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            flowLayoutPanel1.Controls.Add(lbTips);
            flowLayoutPanel1.Controls.Add(ucUpdateItemMouse);
            flowLayoutPanel1.Controls.Add(ucUpdateItem4KDongle);
            flowLayoutPanel1.Controls.Add(ucPairItem8KDongleAndMouse);
            flowLayoutPanel1.Controls.Add(ucUpdateItem1KReceiver);
            flowLayoutPanel1.Controls.Add(lbSWVer);
            flowLayoutPanel1.Location = new System.Drawing.Point(3, 133);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new System.Drawing.Size(716, 608);
            flowLayoutPanel1.TabIndex = 2;
            // 
            // lbTips
            // 
            lbTips.Font = new System.Drawing.Font("MiSans", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, 0);
            lbTips.ForeColor = System.Drawing.Color.DimGray;
            lbTips.Location = new System.Drawing.Point(10, 5);
            lbTips.Margin = new System.Windows.Forms.Padding(10, 5, 3, 0);
            lbTips.Name = "lbTips";
            lbTips.Size = new System.Drawing.Size(693, 65);
            lbTips.Style = Sunny.UI.UIStyle.Custom;
            lbTips.TabIndex = 3;
            lbTips.Text = "升级过程中，请勿移除设备";
            lbTips.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbSWVer
            // 
            lbSWVer.Font = new System.Drawing.Font("MiSans", 10F);
            lbSWVer.ForeColor = System.Drawing.Color.DimGray;
            lbSWVer.Location = new System.Drawing.Point(3, 578);
            lbSWVer.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
            lbSWVer.Name = "lbSWVer";
            lbSWVer.Size = new System.Drawing.Size(713, 23);
            lbSWVer.TabIndex = 20;
            lbSWVer.Text = "Software version.";
            lbSWVer.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ThreadReceiverworker
            // 
            ThreadReceiverworker.DoWork += ThreadReceiverworker_DoWork;
            ThreadReceiverworker.ProgressChanged += ThreadReceiverworker_ProgressChanged;
            ThreadReceiverworker.RunWorkerCompleted += ThreadReceiverworker_RunWorkerCompleted;
            // 
            // ThreadMouseworker
            // 
            ThreadMouseworker.DoWork += ThreadMouseworker_DoWork;
            ThreadMouseworker.RunWorkerCompleted += ThreadMouseworker_RunWorkerCompleted;
            // 
            // Thread4KReceiverworker
            // 
            Thread4KReceiverworker.DoWork += Thread4KReceiverworker_DoWork;
            Thread4KReceiverworker.RunWorkerCompleted += Thread4KReceiverworker_RunWorkerCompleted;
            // 
            // comboxLanguage
            // 
            comboxLanguage.BackColor = System.Drawing.Color.Transparent;
            comboxLanguage.DataSource = null;
            comboxLanguage.DropDownStyle = Sunny.UI.UIDropDownStyle.DropDownList;
            comboxLanguage.FillColor = System.Drawing.Color.Black;
            comboxLanguage.Font = new System.Drawing.Font("MiSans", 12F);
            comboxLanguage.ForeColor = System.Drawing.Color.Black;
            comboxLanguage.ItemHoverColor = System.Drawing.Color.FromArgb(255, 161, 74);
            comboxLanguage.ItemRectColor = System.Drawing.Color.FromArgb(255, 161, 74);
            comboxLanguage.ItemSelectBackColor = System.Drawing.Color.FromArgb(255, 161, 74);
            comboxLanguage.ItemSelectForeColor = System.Drawing.Color.FromArgb(235, 243, 255);
            comboxLanguage.Location = new System.Drawing.Point(605, 40);
            comboxLanguage.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            comboxLanguage.MinimumSize = new System.Drawing.Size(63, 0);
            comboxLanguage.Name = "comboxLanguage";
            comboxLanguage.Padding = new System.Windows.Forms.Padding(0, 0, 30, 2);
            comboxLanguage.Radius = 0;
            comboxLanguage.RectColor = System.Drawing.Color.FromArgb(255, 161, 74);
            comboxLanguage.RectSides = ToolStripStatusLabelBorderSides.None;
            comboxLanguage.Size = new System.Drawing.Size(114, 26);
            comboxLanguage.Style = Sunny.UI.UIStyle.Custom;
            comboxLanguage.StyleCustomMode = true;
            comboxLanguage.TabIndex = 19;
            comboxLanguage.Text = "English";
            comboxLanguage.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            comboxLanguage.Watermark = "";
            comboxLanguage.SelectedIndexChanged += comboxLanguage_SelectedIndexChanged;
            // 
            // timer1
            // 
            timer1.Tick += Timer1_Tick;
            // 
            // ucUpdateItemMouse
            // 
            ucUpdateItemMouse.BackColor = System.Drawing.Color.Transparent;
            ucUpdateItemMouse.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            ucUpdateItemMouse.Location = new System.Drawing.Point(3, 70);
            ucUpdateItemMouse.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            ucUpdateItemMouse.Name = "ucUpdateItemMS";
            ucUpdateItemMouse.Size = new System.Drawing.Size(713, 129);
            ucUpdateItemMouse.TabIndex = 1;
            // 
            // ucUpdateItem4KDongle
            // 
            ucUpdateItem4KDongle.BackColor = System.Drawing.Color.Transparent;
            ucUpdateItem4KDongle.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            ucUpdateItem4KDongle.Location = new System.Drawing.Point(3, 202);
            ucUpdateItem4KDongle.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            ucUpdateItem4KDongle.Name = "ucUpdateItem4K";
            ucUpdateItem4KDongle.Size = new System.Drawing.Size(713, 130);
            ucUpdateItem4KDongle.TabIndex = 2;
            // 
            // ucPairItem8KDongleAndMouse
            // 
            ucPairItem8KDongleAndMouse.BackColor = System.Drawing.Color.Transparent;
            ucPairItem8KDongleAndMouse.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            ucPairItem8KDongleAndMouse.Location = new System.Drawing.Point(3, 338);
            ucPairItem8KDongleAndMouse.Name = "ucPairItem8KDongleAndMouse";
            ucPairItem8KDongleAndMouse.Size = new System.Drawing.Size(713, 105);
            ucPairItem8KDongleAndMouse.TabIndex = 21;
            // 
            // ucUpdateItem1KReceiver
            // 
            ucUpdateItem1KReceiver.BackColor = System.Drawing.Color.Transparent;
            ucUpdateItem1KReceiver.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            ucUpdateItem1KReceiver.Location = new System.Drawing.Point(3, 446);
            ucUpdateItem1KReceiver.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            ucUpdateItem1KReceiver.Name = "ucUpdateItem1K";
            ucUpdateItem1KReceiver.Size = new System.Drawing.Size(713, 119);
            ucUpdateItem1KReceiver.TabIndex = 0;
            // 
            // FormNewUI
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            BackColor = System.Drawing.Color.FromArgb(253, 246, 238);
            BackgroundImage = Properties.Resources.HgBg1Image();
            BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            ClientSize = new System.Drawing.Size(728, 738);
            ControlBoxFillHoverColor = System.Drawing.Color.FromArgb(255, 161, 74);
            ControlBoxForeColor = System.Drawing.Color.FromArgb(16, 67, 123);
            Controls.Add(comboxLanguage);
            Controls.Add(flowLayoutPanel1);
            Controls.Add(lbTitle);
            Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            ForeColor = System.Drawing.Color.White;
            MaximizeBox = false;
            Name = "FormNewUI";
            RectColor = System.Drawing.Color.FromArgb(252, 245, 236);
            ShowRect = false;
            ShowTitleIcon = true;
            Style = Sunny.UI.UIStyle.Custom;
            Text = "升级工具";
            TitleColor = System.Drawing.Color.FromArgb(253, 246, 238);
            TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            TitleForeColor = System.Drawing.Color.FromArgb(91, 88, 88);
            ZoomScaleRect = new System.Drawing.Rectangle(15, 15, 800, 450);
            FormClosing += Form1_FormClosing;
            Load += Form1_Load;
            Shown += Form1_Shown;
            flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private Sunny.UI.UILabel lbTitle;
        private FlowLayoutPanel flowLayoutPanel1;
        private UCUpdateItem ucUpdateItem1KReceiver;
        private UCUpdateItem ucUpdateItemMouse;
        private UCUpdateItem ucUpdateItem4KDongle;
        private Sunny.UI.UILabel lbTips;
        private System.ComponentModel.BackgroundWorker ThreadReceiverworker;
        private System.ComponentModel.BackgroundWorker ThreadMouseworker;
        private System.ComponentModel.BackgroundWorker Thread4KReceiverworker;
        public UIComboBox comboxLanguage;
        private UILabel lbSWVer;
        private System.Windows.Forms.Timer timer1;
        private UCPairItem ucPairItem8KDongleAndMouse;
    }
}
