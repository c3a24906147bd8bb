/*
 * Shows one firmware-update row. It has a message label, an Update button, a result label, a
 * percentage label, a progress bar inside a rounded panel, and a hidden firmware-version link. All
 * of these are public fields for the owning form to drive. The constructor builds the layout and
 * then double-buffers the whole control tree, using the same reflection helpers as the pairing
 * row.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sunny.UI;

namespace CombineFirmwareUpdate
{
	public class UCUpdateItem : UserControl
	{
		public UCUpdateItem()
		{
			this.components = null;
			this.InitializeComponent();
			SetDoubleBuffer(this);
		}

        /// <summary>
        /// Goes depth first, so the progress bar inside pgPanel, two levels down, is also reached.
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
				.SetValue(control, true, null);
			}
		}

		public static void SetDoubleBuffer(Control parent)
        {
			parent.GetType().GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
			.SetValue(parent, true, null);

			TraverseControls(parent);
		 }

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// pgPanel is a nested container, so its layout is suspended and resumed together with
		/// gbox.
		/// </summary>
		private void InitializeComponent()
		{
			this.gbox = new UIGroupBox();
			this.lbPer = new UILabel();
			this.btnUpdater = new UISymbolButton();
			this.btnGetFWVer = new UIMarkLabel();
			this.lbResult = new UILabel();
			this.lbUpdateMsg = new UILabel();
			this.pgPanel = new UIPanel();
			this.progressBarupdate = new UIProcessBar();
			this.gbox.SuspendLayout();
			this.pgPanel.SuspendLayout();
			base.SuspendLayout();
			this.gbox.Controls.Add(this.lbPer);
			this.gbox.Controls.Add(this.btnUpdater);
			this.gbox.Controls.Add(this.btnGetFWVer);
			this.gbox.Controls.Add(this.lbResult);
			this.gbox.Controls.Add(this.lbUpdateMsg);
			this.gbox.Controls.Add(this.pgPanel);
			this.gbox.FillColor = Color.Transparent;
			this.gbox.Font = new Font("MiSans", 12f);
			this.gbox.ForeColor = Color.White;
			this.gbox.Location = new Point(4, 5);
			this.gbox.Margin = new Padding(4, 5, 4, 5);
			this.gbox.MinimumSize = new Size(1, 1);
			this.gbox.Name = "gbox";
			this.gbox.Padding = new Padding(0, 32, 0, 0);
			this.gbox.RectColor = Color.DimGray;
			this.gbox.Size = new Size(708, 120);
			this.gbox.Style = Sunny.UI.UIStyle.Custom;
			this.gbox.TabIndex = 0;
			this.gbox.Text = "z";
			this.gbox.TextAlignment = ContentAlignment.MiddleLeft;
			this.gbox.TitleTop = 8;
			this.lbPer.Font = new Font("Microsoft Sans Serif", 10f);
			this.lbPer.ForeColor = Color.FromArgb(255, 164, 1);
			this.lbPer.ImageAlign = ContentAlignment.BottomCenter;
			this.lbPer.Location = new Point(369, 71);
			this.lbPer.Name = "lbPer";
			this.lbPer.Size = new Size(45, 34);
			this.lbPer.Style = Sunny.UI.UIStyle.Custom;
			this.lbPer.TabIndex = 140;
			this.lbPer.Text = "100%";
			this.lbPer.TextAlign = ContentAlignment.MiddleRight;
			this.btnUpdater.Cursor = Cursors.Hand;
			this.btnUpdater.FillColor = Color.FromArgb(255, 161, 74);
			this.btnUpdater.FillDisableColor = Color.FromArgb(90, 90, 90);
			this.btnUpdater.FillHoverColor = Color.FromArgb(255, 161, 74);
			this.btnUpdater.FillPressColor = Color.FromArgb(255, 161, 74);
			this.btnUpdater.FillSelectedColor = Color.FromArgb(255, 161, 74);
			this.btnUpdater.Font = new Font("MiSans", 10f);
			this.btnUpdater.ForeDisableColor = Color.White;
			this.btnUpdater.Location = new Point(16, 69);
			this.btnUpdater.Margin = new Padding(183, 3, 3, 3);
			this.btnUpdater.MinimumSize = new Size(1, 1);
			this.btnUpdater.Name = "btnUpdater";
			this.btnUpdater.Radius = 38;
			this.btnUpdater.RectColor = Color.FromArgb(255, 161, 74);
			this.btnUpdater.RectDisableColor = Color.FromArgb(90, 90, 90);
			this.btnUpdater.RectHoverColor = Color.FromArgb(255, 161, 74);
			this.btnUpdater.RectPressColor = Color.FromArgb(255, 161, 74);
			this.btnUpdater.RectSelectedColor = Color.FromArgb(255, 161, 74);
			this.btnUpdater.RectSides = ToolStripStatusLabelBorderSides.None;
			this.btnUpdater.Size = new Size(150, 38);
			this.btnUpdater.Style = Sunny.UI.UIStyle.Custom;
			this.btnUpdater.StyleCustomMode = true;
			this.btnUpdater.Symbol = 61543;
			this.btnUpdater.SymbolSize = 0;
			this.btnUpdater.TabIndex = 137;
			this.btnUpdater.Text = "Update";
			this.btnUpdater.TipsFont = new Font("微软雅黑", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.btnGetFWVer.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
			this.btnGetFWVer.AutoSize = true;
			this.btnGetFWVer.Cursor = Cursors.Hand;
			this.btnGetFWVer.Font = new Font("MiSans", 10f);
			this.btnGetFWVer.ForeColor = Color.White;
			this.btnGetFWVer.Location = new Point(546, 22);
			this.btnGetFWVer.MarkColor = Color.FromArgb(255, 164, 1);
			this.btnGetFWVer.MarkPos = UIMarkLabel.UIMarkPos.Bottom;
			this.btnGetFWVer.MarkSize = 1;
			this.btnGetFWVer.Name = "btnGetFWVer";
			this.btnGetFWVer.Padding = new Padding(0, 0, 0, 5);
			this.btnGetFWVer.Size = new Size(148, 24);
			this.btnGetFWVer.TabIndex = 139;
			this.btnGetFWVer.Text = "Get Firmware Version";
			this.btnGetFWVer.TextAlign = ContentAlignment.MiddleCenter;
			this.btnGetFWVer.Visible = false;
			this.lbResult.BackColor = Color.Transparent;
			this.lbResult.Font = new Font("Microsoft Sans Serif", 12f);
			this.lbResult.ForeColor = Color.FromArgb(255, 161, 74);
			this.lbResult.Location = new Point(188, 71);
			this.lbResult.Name = "lbResult";
			this.lbResult.Size = new Size(189, 34);
			this.lbResult.Style = Sunny.UI.UIStyle.Custom;
			this.lbResult.TabIndex = 138;
			this.lbResult.TextAlign = ContentAlignment.MiddleLeft;
			this.lbUpdateMsg.Font = new Font("Microsoft Sans Serif", 10f);
			this.lbUpdateMsg.ForeColor = Color.FromArgb(88, 89, 90);
			this.lbUpdateMsg.ImageAlign = ContentAlignment.BottomCenter;
			this.lbUpdateMsg.Location = new Point(12, 22);
			this.lbUpdateMsg.Name = "lbUpdateMsg";
			this.lbUpdateMsg.Size = new Size(479, 34);
			this.lbUpdateMsg.TabIndex = 135;
			this.lbUpdateMsg.Text = "message";
			this.lbUpdateMsg.TextAlign = ContentAlignment.MiddleLeft;
			this.pgPanel.BackColor = Color.Transparent;
			this.pgPanel.Controls.Add(this.progressBarupdate);
			this.pgPanel.FillColor = Color.Transparent;
			this.pgPanel.Font = new Font("Microsoft Sans Serif", 12f);
			this.pgPanel.Location = new Point(413, 68);
			this.pgPanel.Margin = new Padding(51, 5, 4, 5);
			this.pgPanel.MinimumSize = new Size(1, 1);
			this.pgPanel.Name = "pgPanel";
			this.pgPanel.Radius = 25;
			this.pgPanel.RectColor = Color.FromArgb(255, 164, 1);
			this.pgPanel.Size = new Size(245, 40);
			this.pgPanel.TabIndex = 136;
			this.pgPanel.Text = null;
			this.pgPanel.TextAlignment = ContentAlignment.MiddleCenter;
			this.progressBarupdate.BackColor = Color.Transparent;
			this.progressBarupdate.DecimalPlaces = 0;
			this.progressBarupdate.FillColor = Color.Transparent;
			this.progressBarupdate.Font = new Font("微软雅黑", 12f);
			this.progressBarupdate.ForeColor = Color.White;
			this.progressBarupdate.Location = new Point(3, 10);
			this.progressBarupdate.MinimumSize = new Size(70, 3);
			this.progressBarupdate.Name = "progressBarupdate";
			this.progressBarupdate.Radius = 10;
			this.progressBarupdate.RectColor = Color.FromArgb(255, 161, 74);
			this.progressBarupdate.ShowValue = false;
			this.progressBarupdate.Size = new Size(236, 20);
			this.progressBarupdate.Style = Sunny.UI.UIStyle.Custom;
			this.progressBarupdate.TabIndex = 0;
			this.progressBarupdate.Text = "uiProcessBar1";
			base.AutoScaleDimensions = new SizeF(96f, 96f);
			base.AutoScaleMode = AutoScaleMode.Dpi;
			this.BackColor = Color.Transparent;
			this.BackgroundImageLayout = ImageLayout.Zoom;
			base.Controls.Add(this.gbox);
			this.DoubleBuffered = true;
			base.Name = "UCUpdateItem";
			base.Size = new Size(716, 131);
			this.gbox.ResumeLayout(false);
			this.gbox.PerformLayout();
			this.pgPanel.ResumeLayout(false);
			base.ResumeLayout(false);
		}

		private IContainer components = null;

		public UIMarkLabel btnGetFWVer;

		public UILabel lbResult;

		public UILabel lbUpdateMsg;

		public UIPanel pgPanel;

		public UIProcessBar progressBarupdate;

		public UISymbolButton btnUpdater;

		public UIGroupBox gbox;

		public UILabel lbPer;
	}
}
