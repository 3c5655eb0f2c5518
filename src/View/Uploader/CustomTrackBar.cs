/*
 * Custom-painted five-step slider for picking one of the listed sizes. It shows an orange rounded
 * bar, a triangle and a child Label under each step, and a grey thumb. The width minus a 20-pixel
 * margin is split into equal slots (Space). A press jumps Value to the clicked slot and dragging
 * moves it one slot at a time. Each change goes through FireValueChanged, which raises
 * ValueChanged only when Value differs from the last reported one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BelveVo.View.Uploader
{
    public sealed class CustomTrackBar : Control, ISupportInitialize
    {
        public event Action<object, EventArgs> ValueChanged;

        /// <summary>
        /// Pixel sizes: bar height, triangle half-width, thumb half-width, and the bar's inset from
        /// the top and left.
        /// </summary>
        private struct SizeOf
        {
            public const int Height = 10;
            public const int Triangle = 5;
            public const int Thumb = 7;
            public const int Offset = 5;
        }

        public int Value { get; private set; }

        /// <summary>
        /// With width 520, Space is (520 − 20) / 5 = 100, so Value 2 sits at 200 + 50 + 10 = 260.
        /// </summary>
        private int X
        {
            get { return Space * Value + Space / 2 + 10; }
        }

        private int Space
        {
            get { return (ClientRectangle.Width - 20) / labels.Count; }
        }

        /// <summary>
        /// The count sets the number of steps. The order matches the child Labels added in the
        /// constructor, which DrawLabelsAndTriangles positions by index.
        /// </summary>
        private readonly List<string> labels = new List<string>
                                                   {
                                                       "Thumb",
                                                       "Small",
                                                       "Medium",
                                                       "Large",
                                                       "Fullsize"
                                                   };

        public CustomTrackBar()
        {
            SetStyle(ControlStyles.UserPaint, true);

            foreach (var str in labels)
            {
                Controls.Add(new Label()
                                 {
                                     Text = str,
                                     AutoSize = false,
                                     Width = 90,
                                     TextAlign = ContentAlignment.MiddleCenter,
                                     Font = new Font(UploaderForm.FontFamilyRegular, 9, FontStyle.Regular, GraphicsUnit.Point, 0, true)
                                 });
            }

            DoubleBuffered = true;
            Cursor = Cursors.Hand;
            // Starts on the middle step; oldValue matches it, so a first press on that step raises
            // no event.
            Value = oldValue = 2;
            // The thumb is 14 pixels wide, centred on X, and runs from y 3 to 15, covering the bar
            // drawn from y 5 to 15.
            thumbRectangle = new Rectangle(X - SizeOf.Thumb, 3, 2 * SizeOf.Thumb, SizeOf.Height + 2);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            thumbRectangle.X = X - SizeOf.Thumb;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The thumb is drawn last so it sits over the bar.
            DrawScrollLine(e.Graphics);
            DrawLabelsAndTriangles(e.Graphics);
            DrawThumb(e.Graphics);
        }

        private bool thumbClicked;
        private Rectangle thumbRectangle;

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A press anywhere starts a drag, not only a press on the thumb. With Space 100, a
            // click at x 340 gives step 3, and clicks past the last slot clamp to 4.
            thumbClicked = true;

            Value = Math.Min(e.Location.X / Space, labels.Count - 1);
            FireValueChanged();
        }

        /// <summary>
        /// The value last reported; starts equal to Value.
        /// </summary>
        private int oldValue;

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!thumbClicked) return;

            // The repaint runs later on the message loop, so it already sees thumbClicked false
            // and draws the thumb light grey.
            Invalidate();
            thumbClicked = false;

            FireValueChanged();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!thumbClicked) return;

            // Moves at most one step per move event. With Space 100 and X 260, it steps right past
            // x 310 and left below x 210.
            if (Value < labels.Count - 1 && e.Location.X > X + (Space / 2))
            {
                Value += 1;
            }
            else if (Value > 0 && e.Location.X < X - (Space / 2))
            {
                Value -= 1;
            }

            // Called on every move while dragging, but the event is raised only when the step
            // changed.
            FireValueChanged();
        }

        private void FireValueChanged()
        {
            // oldValue is updated even when no handler is attached.
            if (oldValue != Value && ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
            oldValue = Value;

            Invalidate();
        }

        private void DrawThumb(Graphics graphics)
        {
            thumbRectangle.X = X - SizeOf.Thumb;
 
            var brush = new SolidBrush(thumbClicked ? UploaderForm.DarkGray : UploaderForm.LightGray);
            graphics.FillRectangle(brush, thumbRectangle);
            graphics.FillPolygon(brush, new Point[]
                                            {
                                                new Point(X - SizeOf.Thumb, SizeOf.Height + SizeOf.Triangle),
                                                new Point(X, SizeOf.Height + SizeOf.Triangle + SizeOf.Thumb),
                                                new Point(X + SizeOf.Thumb, SizeOf.Height + SizeOf.Triangle)
                                            });
            brush.Dispose();
        }

        private void DrawLabelsAndTriangles(Graphics graphics)
        {
            var brush = new SolidBrush(UploaderForm.Orange);
            for (int i = 0; i < labels.Count; i++)
            {
                // Same centre formula as X, so step i's triangle, its label and the thumb at Value
                // i line up.
                var x = Space / 2 + 10 + i * Space;
                graphics.FillPolygon(brush,
                                     new Point[]
                                         {
                                             new Point(x - SizeOf.Triangle, SizeOf.Height + SizeOf.Triangle),
                                             new Point(x, SizeOf.Height + 2 * SizeOf.Triangle),
                                             new Point(x + SizeOf.Triangle, SizeOf.Height + SizeOf.Triangle)
                                         });

                var label = Controls[i];
                label.Left = x - label.Width/2;
                // Placing labels during paint keeps them aligned after resizes without a separate
                // layout handler.
                label.Top = ClientRectangle.Height - label.Height;
            }
            brush.Dispose();
        }

        private void DrawScrollLine(Graphics graphics)
        {
            var brush = new SolidBrush(UploaderForm.Orange);

            // The bar is a rectangle from x 10 to width − 10 with half-ellipse caps, each 15 by
            // 10. The left cap sweeps from the top through the left side, and the right cap from
            // the bottom through the right side.
            graphics.FillPie(brush, SizeOf.Offset, SizeOf.Offset - 1, 2 * SizeOf.Triangle + SizeOf.Offset, SizeOf.Height, -90, -180);
            graphics.FillRectangle(brush, SizeOf.Triangle + SizeOf.Offset, SizeOf.Offset, ClientRectangle.Width - 2 * (SizeOf.Triangle + SizeOf.Offset), SizeOf.Height);
            graphics.FillPie(brush, ClientRectangle.Width - 2 * (SizeOf.Triangle + SizeOf.Offset), SizeOf.Offset - 1, 2 * SizeOf.Triangle + SizeOf.Offset, SizeOf.Height, 90, -180);
            brush.Dispose();
        }

        #region ISupportInitialize Members

        /// <summary>
        /// Both ISupportInitialize members do nothing, so designer calls around setup have no
        /// effect.
        /// </summary>
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        #endregion
    }
}
