// Stand-in for the Sunny.UI controls, which no package registry here serves. Each control is the
// matching Windows Forms control with the members the program sets; colours, radii, sides and
// styles are stored, and where Windows Forms has a counterpart that shows one (a fill as the back
// colour, a group box's title as its text), that counterpart is used. No custom painting.
using System.Drawing;
using System.Windows.Forms;

namespace Sunny.UI
{
    public enum UIStyle { Custom }

    public enum UIDropDownStyle { DropDown, DropDownList }

    public class UIForm : Form
    {
        public UIForm()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        public Color RectColor { get; set; }
        public Color ControlBoxFillHoverColor { get; set; }
        public Color ControlBoxForeColor { get; set; }
        public bool ShowRect { get; set; }
        public bool ShowTitleIcon { get; set; }
        public UIStyle Style { get; set; }
        public Color TitleColor { get; set; }
        public Font TitleFont { get; set; }
        public Color TitleForeColor { get; set; }
        public Rectangle ZoomScaleRect { get; set; }
    }

    public class UILabel : Label
    {
        public UILabel()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        public UIStyle Style { get; set; }
    }

    public class UIMarkLabel : UILabel
    {
        public enum UIMarkPos { Bottom }

        public Color MarkColor { get; set; }
        public UIMarkPos MarkPos { get; set; }
        public int MarkSize { get; set; }
    }

    public class UIComboBox : ComboBox
    {
        public UIComboBox()
        {
            // Mono hands a combo's back colour to an inner text box that refuses a transparent
            // one; a drop-down list has no text box, so it starts as one.
            base.DropDownStyle = ComboBoxStyle.DropDownList;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        protected override void OnFontChanged(System.EventArgs e)
        {
            base.OnFontChanged(e);
            // Mono's list leaves out a line that does not fit its item whole, and a fallback font
            // for Chinese is taller than the item height Mono takes from the font.
            ItemHeight = Font.Height * 5 / 4;
        }

        public new UIDropDownStyle DropDownStyle
        {
            get { return base.DropDownStyle == ComboBoxStyle.DropDownList ? UIDropDownStyle.DropDownList : UIDropDownStyle.DropDown; }
            set { base.DropDownStyle = value == UIDropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
        }

        public Color FillColor { get { return BackColor; } set { BackColor = value; } }
        public Color ItemHoverColor { get; set; }
        public Color ItemRectColor { get; set; }
        public Color ItemSelectBackColor { get; set; }
        public Color ItemSelectForeColor { get; set; }
        public int Radius { get; set; }
        public Color RectColor { get; set; }
        public ToolStripStatusLabelBorderSides RectSides { get; set; }
        public UIStyle Style { get; set; }
        public bool StyleCustomMode { get; set; }
        public ContentAlignment TextAlignment { get; set; }
        public string Watermark { get; set; }
    }

    public class UISymbolButton : Button
    {
        private Color fillColor;
        private Color fillDisableColor;

        public UISymbolButton()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        /// <summary>The fill shows as the back colour, the disabled fill while disabled.</summary>
        public Color FillColor { get { return fillColor; } set { fillColor = value; ShowFill(); } }
        public Color FillDisableColor { get { return fillDisableColor; } set { fillDisableColor = value; ShowFill(); } }
        public Color FillHoverColor { get; set; }
        public Color FillPressColor { get; set; }
        public Color FillSelectedColor { get; set; }
        public Color ForeDisableColor { get; set; }
        public int Radius { get; set; }
        public Color RectColor { get; set; }
        public Color RectDisableColor { get; set; }
        public Color RectHoverColor { get; set; }
        public Color RectPressColor { get; set; }
        public Color RectSelectedColor { get; set; }
        public ToolStripStatusLabelBorderSides RectSides { get; set; }
        public UIStyle Style { get; set; }
        public bool StyleCustomMode { get; set; }
        public int Symbol { get; set; }
        public int SymbolSize { get; set; }
        public Font TipsFont { get; set; }

        protected override void OnEnabledChanged(System.EventArgs e)
        {
            ShowFill();
            base.OnEnabledChanged(e);
        }

        private void ShowFill()
        {
            Color color = Enabled || fillDisableColor.IsEmpty ? fillColor : fillDisableColor;
            if (!color.IsEmpty)
                BackColor = color;
        }
    }

    public class UIGroupBox : GroupBox
    {
        public UIGroupBox()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        public Color FillColor { get { return BackColor; } set { BackColor = value; } }
        public Color RectColor { get; set; }
        public UIStyle Style { get; set; }
        public ContentAlignment TextAlignment { get; set; }
        public int TitleTop { get; set; }
    }

    public class UIPanel : Panel
    {
        public UIPanel()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        public Color FillColor { get { return BackColor; } set { BackColor = value; } }
        public int Radius { get; set; }
        public Color RectColor { get; set; }
        public ContentAlignment TextAlignment { get; set; }
    }

    public class UIProcessBar : ProgressBar
    {
        public UIProcessBar()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        public int DecimalPlaces { get; set; }
        public Color FillColor { get { return BackColor; } set { BackColor = value; } }
        public int Radius { get; set; }
        public Color RectColor { get; set; }
        public bool ShowValue { get; set; }
        public new UIStyle Style { get; set; }
    }
}
