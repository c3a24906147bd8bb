/*
 * Shows one pairing row. It is a group box holding an instruction label, a pairing button, a
 * status label and a hidden firmware-version link. The controls are public fields so the owning
 * form can set their text and attach handlers. After the designer layout is built, the constructor
 * switches on double buffering for the control and for every child control present at that moment.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Sunny.UI;

namespace CombineFirmwareUpdate
{
    public class UCPairItem : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        public UIMarkLabel btnGetFWVer;
        public UILabel lbPairMsg;
        public UISymbolButton btnPair;
        public UIGroupBox gbox;
        public UILabel lbPairStatus;

        public UCPairItem()
        {
            this.components = null;
            this.InitializeComponent();
            // This must run after InitializeComponent, because the traversal only reaches controls
            // already added to Controls.
            SetDoubleBuffer(this);
        }

        /// <summary>
        /// Walks the tree depth first and writes each name to the console. It reaches a control's
        /// children before setting the protected DoubleBuffered flag on that control through
        /// reflection.
        /// </summary>
        public static void TraverseControls(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                Console.WriteLine(control.Name);
                if(control.HasChildren)
                {
                    TraverseControls(control); // Call the function recursively
                }
                control.GetType().GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(control, true, null);}
        }

        /// <summary>
        /// Sets the flag on the root itself, because TraverseControls only touches descendants.
        /// </summary>
        public static void SetDoubleBuffer(Control parent)
        {
            parent.GetType().GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(parent, true, null);   TraverseControls(parent);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.gbox = new Sunny.UI.UIGroupBox();
            this.lbPairStatus = new Sunny.UI.UILabel();
            this.btnPair = new Sunny.UI.UISymbolButton();
            this.btnGetFWVer = new Sunny.UI.UIMarkLabel();
            this.lbPairMsg = new Sunny.UI.UILabel();
            this.gbox.SuspendLayout();
            this.SuspendLayout();
            this.gbox.Controls.Add(this.lbPairStatus);
            this.gbox.Controls.Add(this.btnPair);
            this.gbox.Controls.Add(this.btnGetFWVer);
            this.gbox.Controls.Add(this.lbPairMsg);
            this.gbox.FillColor = Color.Transparent;
            this.gbox.Font = new Font("MiSans", 12f);
            this.gbox.ForeColor = Color.White;
            this.gbox.Location = new Point(4, 5);
            this.gbox.Margin = new Padding(4, 5, 4, 5);
            this.gbox.MinimumSize = new Size(1, 1);
            this.gbox.Name = "gbox";
            this.gbox.Padding = new Padding(0, 32, 0, 0);
            this.gbox.RectColor = Color.DimGray;
            this.gbox.Size = new Size(708, 99);
            this.gbox.Style = Sunny.UI.UIStyle.Custom;
            this.gbox.TabIndex = 0;
            this.gbox.Text = "z";
            this.gbox.TextAlignment = ContentAlignment.MiddleLeft;
            this.gbox.TitleTop = 8;
            this.lbPairStatus.Font = new Font("Microsoft Sans Serif", 10f);
            this.lbPairStatus.ForeColor = Color.FromArgb(255, 164, 1);
            this.lbPairStatus.ImageAlign = ContentAlignment.BottomCenter;
            this.lbPairStatus.Location = new Point(189, 55);
            this.lbPairStatus.Name = "lbPairStatus";
            this.lbPairStatus.Size = new Size(482, 34);
            this.lbPairStatus.Style = Sunny.UI.UIStyle.Custom;
            this.lbPairStatus.TabIndex = 140;
            this.lbPairStatus.TextAlign = ContentAlignment.MiddleLeft;
            this.btnPair.Cursor = Cursors.Hand;
            this.btnPair.FillColor = Color.FromArgb(255, 161, 74);
            this.btnPair.FillDisableColor = Color.FromArgb(90, 90, 90);
            this.btnPair.FillHoverColor = Color.FromArgb(255, 161, 74);
            this.btnPair.FillPressColor = Color.FromArgb(255, 161, 74);
            this.btnPair.FillSelectedColor = Color.FromArgb(255, 161, 74);
            this.btnPair.Font = new Font("MiSans", 10f);
            this.btnPair.ForeDisableColor = Color.White;
            this.btnPair.Location = new Point(16, 53);
            this.btnPair.Margin = new Padding(183, 3, 3, 3);
            this.btnPair.MinimumSize = new Size(1, 1);
            this.btnPair.Name = "btnPair";
            this.btnPair.Radius = 38;
            this.btnPair.RectColor = Color.FromArgb(255, 161, 74);
            this.btnPair.RectDisableColor = Color.FromArgb(90, 90, 90);
            this.btnPair.RectHoverColor = Color.FromArgb(255, 161, 74);
            this.btnPair.RectPressColor = Color.FromArgb(255, 161, 74);
            this.btnPair.RectSelectedColor = Color.FromArgb(255, 161, 74);
            this.btnPair.RectSides = ToolStripStatusLabelBorderSides.None;
            this.btnPair.Size = new Size(150, 38);
            this.btnPair.Style = Sunny.UI.UIStyle.Custom;
            this.btnPair.StyleCustomMode = true;
            this.btnPair.Symbol = 61543;
            this.btnPair.SymbolSize = 0;
            this.btnPair.TabIndex = 137;
            this.btnPair.Text = "Initiate Pairing";
            this.btnPair.TipsFont = new Font("微软雅黑", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.btnGetFWVer.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
            this.btnGetFWVer.AutoSize = true;
            this.btnGetFWVer.Cursor = Cursors.Hand;
            this.btnGetFWVer.Font = new Font("MiSans", 10f);
            this.btnGetFWVer.ForeColor = Color.White;
            this.btnGetFWVer.Location = new Point(557, 127);
            this.btnGetFWVer.MarkColor = Color.FromArgb(255, 164, 1);
            this.btnGetFWVer.MarkPos = Sunny.UI.UIMarkLabel.UIMarkPos.Bottom;
            this.btnGetFWVer.MarkSize = 1;
            this.btnGetFWVer.Name = "btnGetFWVer";
            this.btnGetFWVer.Padding = new Padding(0, 0, 0, 5);
            this.btnGetFWVer.Size = new Size(148, 24);
            this.btnGetFWVer.TabIndex = 139;
            this.btnGetFWVer.Text = "Get Firmware Version";
            this.btnGetFWVer.TextAlign = ContentAlignment.MiddleCenter;
            this.btnGetFWVer.Visible = false;
            this.lbPairMsg.Font = new Font("Microsoft Sans Serif", 10f);
            this.lbPairMsg.ForeColor = Color.FromArgb(88, 89, 90);
            this.lbPairMsg.ImageAlign = ContentAlignment.BottomCenter;
            this.lbPairMsg.Location = new Point(12, 12);
            this.lbPairMsg.Name = "lbPairMsg";
            this.lbPairMsg.Size = new Size(561, 34);
            this.lbPairMsg.TabIndex = 135;
            this.lbPairMsg.Text = "Pair mouse & dongle after completing above updates.";
            this.lbPairMsg.TextAlign = ContentAlignment.MiddleLeft;
            this.AutoScaleDimensions = new SizeF(96f, 96f);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.Transparent;
            this.BackgroundImageLayout = ImageLayout.Zoom;
            this.Controls.Add(this.gbox);
            this.DoubleBuffered = true;
            this.Name = "UCPairItem";
            this.Size = new Size(716, 110);
            this.gbox.ResumeLayout(false);
            this.gbox.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
