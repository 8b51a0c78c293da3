/*
 * Stand-in for the commercial barcode control that Form1 hosts, which no package registry serves.
 * Written from Form1's calls alone. It draws its Text as a Code 39 barcode (the bar pattern comes
 * from ZXing.Net) with the text under the bars, ForeColor on BackColor. Narrow elements are
 * NarrowBarWidthInch wide and wide ones BarRatio times that; BoundaryZoneXInch and
 * BoundaryZoneYInch are the margins, and bars and text fit in BarcodeHeightInch. The Milli values
 * are kept as set. OnPaint, SaveImageAs and SaveMetafile share one layout.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Oxage.Wmf;

namespace TechnoRiver.SmartCodeDeveloper
{
    public class SmartCodeDeveloperControl : Control
    {
        public enum BarcodeRotation { Normal }

        public BarcodeRotation PreviousRotation { get; set; }
        public decimal BarcodeHeightInch { get; set; }
        public decimal BarcodeHeightMilli { get; set; }
        public decimal BoundaryZoneXInch { get; set; }
        public decimal BoundaryZoneXMilli { get; set; }
        public decimal BoundaryZoneYInch { get; set; }
        public decimal BoundaryZoneYMilli { get; set; }
        public decimal NarrowBarWidthInch { get; set; }
        public decimal NarrowBarWidthMilli { get; set; }
        public decimal TextDistanceInch { get; set; }
        public decimal TextDistanceMilli { get; set; }
        public double BarRatio { get; set; }

        public SmartCodeDeveloperControl()
        {
            // Form1 sets no text, so the barcode shows this message.
            Text = "12345678";
        }

        /// <summary>
        /// Returns the bars at the given resolution, and in textAt the top centre of the text line.
        /// ZXing gives one bool a module, a wide element being two modules.
        /// </summary>
        private List<RectangleF> LayoutBars(float dpiX, float dpiY, out PointF textAt)
        {
            bool[] modules = new ZXing.OneD.Code39Writer().encode(Text);
            float narrow = (float)NarrowBarWidthInch * dpiX, left = (float)BoundaryZoneXInch * dpiX, x = left;
            float top = (float)BoundaryZoneYInch * dpiY, distance = (float)TextDistanceInch * dpiY;
            float barHeight = (float)BarcodeHeightInch * dpiY - 2 * top - distance - Font.GetHeight(dpiY);
            var bars = new List<RectangleF>();
            for (int i = 0, run; i < modules.Length; i += run)
            {
                for (run = 1; i + run < modules.Length && modules[i + run] == modules[i]; run++) { }
                float width = run == 1 ? narrow : narrow * (float)BarRatio;
                if (modules[i])
                    bars.Add(new RectangleF(x, top, width, barHeight));
                x += width;
            }
            textAt = new PointF((left + x) / 2, top + barHeight + distance);
            return bars;
        }

        private void Draw(Graphics g)
        {
            g.Clear(BackColor);
            PointF textAt;
            using (var brush = new SolidBrush(ForeColor))
            using (var format = new StringFormat { Alignment = StringAlignment.Center })
            {
                foreach (RectangleF bar in LayoutBars(g.DpiX, g.DpiY, out textAt))
                    g.FillRectangle(brush, bar);
                g.DrawString(Text, Font, brush, textAt, format);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(e.Graphics);
            base.OnPaint(e);
        }

        public void SaveImageAs(string fileName, ImageFormat format)
        {
            using (var bitmap = new Bitmap(Width, Height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    Draw(g);
                bitmap.Save(fileName, format);
            }
        }

        /// <summary>
        /// Writes a placeable Windows Metafile of the control's size (pixels at 96 dpi) in twips, 1440 an inch.
        /// </summary>
        public void SaveMetafile(string fileName)
        {
            const int twips = 1440;
            var wmf = new WmfDocument { Width = Width * twips / 96, Height = Height * twips / 96 };
            wmf.Format.Unit = twips;
            PointF textAt;
            List<RectangleF> bars = LayoutBars(twips, twips, out textAt);
            wmf.AddCreatePenIndirect(ForeColor, PenStyle.PS_NULL, 0);
            wmf.AddCreateBrushIndirect(BackColor);
            wmf.AddCreateBrushIndirect(ForeColor);
            wmf.AddCreateFontIndirect(Font.Name, -(int)(Font.SizeInPoints * 20));
            wmf.AddSelectObject(0);
            wmf.AddSelectObject(1);
            wmf.AddRectangle(0, 0, wmf.Width, wmf.Height);
            wmf.AddSelectObject(2);
            foreach (RectangleF bar in bars)
                wmf.AddRectangle(Rectangle.Round(bar));
            wmf.AddSelectObject(3);
            wmf.AddTextColor(ForeColor);
            wmf.AddTextAlignment(TextAlignmentMode.TA_CENTER);
            wmf.AddText(Text, Point.Round(textAt));
            wmf.Save(fileName);
        }
    }
}
