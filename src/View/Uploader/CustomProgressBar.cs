using System.Drawing;
using System.Windows.Forms;

namespace BelveVo.View.Uploader
{
    /// <summary>
    /// Progress bar drawn entirely by OnPaint, filled in UploaderForm.Green.
    /// </summary>
    class CustomProgressBar : ProgressBar
    {
        public CustomProgressBar()
        {
            // Without UserPaint the native control draws itself and OnPaint is never called.
            SetStyle(ControlStyles.UserPaint, true);
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // None... Helps control the flicker.
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            const int inset = 1; // A single inset value to control the sizing of the inner rect.

            // Drawn to a bitmap first and copied in one call to avoid flicker.
            using (Bitmap offscreenImage = new Bitmap(Width, Height))
            {
                using (Graphics offscreen = Graphics.FromImage(offscreenImage))
                {
                    // Clear the background each time a custom progress bar is drawn (the track,
                    // where no visual styles draw one, as under Mono).
                    offscreen.Clear(BackColor);
                    var rect = new Rectangle(0, 0, Width, Height);
                    if (ProgressBarRenderer.IsSupported)
                        ProgressBarRenderer.DrawHorizontalBar(offscreen, rect);

                    rect.Inflate(new Size(-inset, -inset)); // Deflate inner rect.
                    // Fill scales with Value/Maximum. For example, a 100-pixel bar gives an inner
                    // width of 98, and Value 30 of 100 gives 29.
                    rect.Width = (int)(rect.Width * ((double)Value / Maximum));
                    if (rect.Width == 0) rect.Width = 1; // Can't draw rec with width of 0.

                    // Color the chunks. Starts at the inset, so a one-pixel edge of the bar stays
                    // unfilled.
                    using (var brush = new SolidBrush(UploaderForm.Green))
                        offscreen.FillRectangle(brush, inset, inset, rect.Width, rect.Height);

                    //paint the image onto the Displayed Control
                    e.Graphics.DrawImage(offscreenImage, 0, 0);
                }
            }
        }
    }
}
