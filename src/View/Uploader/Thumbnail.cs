/*
 * A picture box that shows a square crop of an image file at 70 by 70 pixels and flips a checked
 * state on each click. OnClick toggles IsChecked, repaints, then raises ThumbnailClicked, and
 * OnPaint draws the green border and marker only for thumbnails that are both uploaded and
 * checked. Subscriptions to the event are stored with a lock-free compare-and-swap loop.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
using SkyPath.Properties;

namespace BelveVo.View.Uploader
{
    public sealed class Thumbnail : PictureBox
    {
        #region Events

        /// <summary>
        /// Backing delegate for ThumbnailClicked; OnClick invokes it.
        /// </summary>
        private Action ThumbnailChecked;

        public event Action ThumbnailClicked
        {
            add
            {
                Action snapshot;
                Action combined;

                // Retries until no other thread has replaced the delegate between the read and the
                // swap, so concurrent subscriptions are not lost.
                do
                {
                    snapshot = ThumbnailChecked;
                    combined = (Action) Delegate.Combine(snapshot, value);
                } while (snapshot != Interlocked.CompareExchange(ref ThumbnailChecked, combined, snapshot));
            }
            remove
            {
                Action snapshot;
                Action remaining;
                do
                {
                    snapshot = ThumbnailChecked;
                    remaining = (Action) Delegate.Remove(snapshot, value);
                } while (snapshot != Interlocked.CompareExchange(ref ThumbnailChecked, remaining, snapshot));
            }
        }

        #endregion

        public bool IsUploaded { get; set; }

        public bool IsChecked { get; set; }

        public Thumbnail(string imagePath)
        {
            BorderStyle = BorderStyle.None;
            SizeMode = PictureBoxSizeMode.StretchImage;
            Image = PrepareImage(imagePath);

            Width = Height = 70;

            // New thumbnails start checked.
            IsChecked = true;

            Cursor = Cursors.Hand;
        }

        private static Image PrepareImage(string imagePath)
        {
            using (Bitmap image = new Bitmap(imagePath))
            {
                #region new resized bitmap

                // Crops to the shorter side, taken from the top-left corner; for example an
                // 800x600 image yields its left 600x600 square.
                int dimension = Math.Min(image.Width, image.Height);

                Bitmap resultBitmap = new Bitmap(dimension, dimension);
                using (Graphics graphic = Graphics.FromImage(resultBitmap))
                {
                    graphic.DrawImage(image, 0, 0, new Rectangle(0, 0, dimension, dimension), GraphicsUnit.Pixel);
                    graphic.Flush();
                }

                #endregion

                return resultBitmap;
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            IsChecked = !IsChecked;
            Invalidate();

            // Raised after the toggle, so handlers read the new IsChecked value.
            if (ThumbnailChecked != null)
                ThumbnailChecked();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (!IsUploaded || !IsChecked)
                return;

            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, UploaderForm.Green, ButtonBorderStyle.Solid);

            using (Bitmap image = Resources.selected)
            {
                // Anchors the marker to the bottom-right corner.
                e.Graphics.DrawImage(image, Width - image.Width, Height - image.Height);
            }
        }
    }
}
