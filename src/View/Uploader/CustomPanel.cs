/*
 * Panel that drops the standard border and, after the base paint, draws a thin solid light grey
 * line around its client area on every paint.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BelveVo.View.Uploader
{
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
            // The border follows the panel's edge, also on a partial repaint.
            ControlPaint.DrawBorder(e.Graphics,
                                        ClientRectangle,
                                        borderColor, ButtonBorderStyle.Solid);
        }
    }
}
