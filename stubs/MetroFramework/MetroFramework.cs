// Stand-in for the MetroFramework UI library, which NuGet does not serve here: plain Windows Forms
// controls with only the members that the updater's form sets.
using System.Drawing;
using System.Windows.Forms;

namespace MetroFramework
{
    /// <summary>
    /// Each enum here holds just the one value the form sets, while MetroFramework's own enums
    /// offer more, such as further colour styles and a dark theme.
    /// </summary>
    public enum MetroColorStyle { Green }
    public enum MetroThemeStyle { Light }
    public enum MetroLabelSize { Small }
    public enum MetroLabelWeight { Light }
    public enum MetroProgressBarSize { Small }
    public enum MetroProgressBarWeight { Light }
}

namespace MetroFramework.Forms
{
    public class MetroForm : Form
    {
        public bool Resizable
        {
            get { return FormBorderStyle == FormBorderStyle.Sizable; }
            set { FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle; }
        }
    }
}

namespace MetroFramework.Controls
{
    public enum MetroLabelMode { Default }

    /// <summary>
    /// These Metro properties only store values and change no drawing, unlike MetroFramework, where
    /// they set how the control paints.
    /// </summary>
    public class MetroProgressBar : ProgressBar
    {
        public MetroProgressBarSize FontSize { get; set; }
        public MetroProgressBarWeight FontWeight { get; set; }
        public bool HideProgressText { get; set; }
        public ProgressBarStyle ProgressBarStyle { get { return base.Style; } set { base.Style = value; } }
        public new MetroColorStyle Style { get; set; }
        public object StyleManager { get; set; }
        public ContentAlignment TextAlign { get; set; }
        public MetroThemeStyle Theme { get; set; }
    }

    public class MetroLabel : Label
    {
        public bool CustomBackground { get; set; }
        public MetroLabelSize FontSize { get; set; }
        public MetroLabelWeight FontWeight { get; set; }
        public MetroLabelMode LabelMode { get; set; }
        public MetroColorStyle Style { get; set; }
        public object StyleManager { get; set; }
        public MetroThemeStyle Theme { get; set; }
        public bool UseStyleColors { get; set; }
    }
}
