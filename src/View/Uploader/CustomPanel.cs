using System.Drawing;
using System.Windows.Forms;

namespace BelveVo.View.Uploader
{
    /// <summary>
    /// Panel with a flat one-pixel light-gray border in place of the system border.
    /// </summary>
    public class CustomPanel : Panel
    {
        private readonly Color borderColor = Color.FromArgb(230, 230, 230);
        public CustomPanel()
        {
            BorderStyle = BorderStyle.None;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The border follows the clip rectangle, so a partial repaint outlines only the
            // invalidated area.
            ControlPaint.DrawBorder(e.Graphics,
                                        e.ClipRectangle,
                                        borderColor, ButtonBorderStyle.Solid);
        }
    }
}
