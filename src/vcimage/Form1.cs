/*
 * Builds a window that holds a barcode control and a Save button. Clicking Save asks for a file
 * name and writes the barcode as a metafile or as a PNG, depending on which filter the user
 * picked. The constructor runs InitializeComponent and disposes the form if that throws. Dispose
 * releases the components container before the base form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace vcimage
{
    public class Form1 : Form
    {
        private TechnoRiver.SmartCodeDeveloper.SmartCodeDeveloperControl SmartCodeDeveloperControl1;
        private Button button1;
        private Container components; 

        public Form1()
        {
            // initialized becomes true only after InitializeComponent returns, so the finally disposes
            // the half-built form only when setup threw; the exception still propagates to the
            // caller.
            bool initialized = false;
            try
            {
                this.InitializeComponent();
                initialized = true;
            }
            finally
            {
                if (!initialized)
                    base.Dispose(true);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // The components go first, and base.Dispose(true) sits in a finally so the form itself
            // is torn down even if DisposeComponents throws.
            if (disposing)
            {
                try
                {
                    this.DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(false);
        }

        private void DisposeComponents()
        {
            // Does nothing when the container is null; otherwise Container.Dispose also disposes
            // every component it holds.
            if (this.components == null)
                return;
            this.components.Dispose();
        }

        private void InitializeComponent()
        {
           this.SmartCodeDeveloperControl1 = new TechnoRiver.SmartCodeDeveloper.SmartCodeDeveloperControl();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // SmartCodeDeveloperControl1
            // 
            this.SmartCodeDeveloperControl1.BackColor = System.Drawing.Color.White;
            this.SmartCodeDeveloperControl1.BarcodeHeightInch = new decimal(new int[] {
            1240,
            0,
            0,
            196608});
            this.SmartCodeDeveloperControl1.BarcodeHeightMilli = new decimal(new int[] {
            31485,
            0,
            0,
            196608});
            this.SmartCodeDeveloperControl1.BarRatio = 3D;
            this.SmartCodeDeveloperControl1.BoundaryZoneXInch = new decimal(new int[] {
            104,
            0,
            0,
            196608});
            this.SmartCodeDeveloperControl1.BoundaryZoneXMilli = new decimal(new int[] {
            2646,
            0,
            0,
            196608});
            this.SmartCodeDeveloperControl1.BoundaryZoneYInch = new decimal(new int[] {
            69,
            0,
            0,
            196608});
            this.SmartCodeDeveloperControl1.BoundaryZoneYMilli = new decimal(new int[] {
            1764,
            0,
            0,
            196608});
            this.SmartCodeDeveloperControl1.ForeColor = System.Drawing.Color.Black;
            this.SmartCodeDeveloperControl1.Location = new System.Drawing.Point(12, 12);
            this.SmartCodeDeveloperControl1.Name = "SmartCodeDeveloperControl1";
            this.SmartCodeDeveloperControl1.NarrowBarWidthInch = new decimal(new int[] {
            14,
            0,
            0,
            196608});
            this.SmartCodeDeveloperControl1.NarrowBarWidthMilli = new decimal(new int[] {
            353,
            0,
            0,
            196608});
            this.SmartCodeDeveloperControl1.PreviousRotation = TechnoRiver.SmartCodeDeveloper.SmartCodeDeveloperControl.BarcodeRotation.Normal;
            this.SmartCodeDeveloperControl1.Size = new System.Drawing.Size(349, 119);
            this.SmartCodeDeveloperControl1.TabIndex = 0;
            this.SmartCodeDeveloperControl1.TextDistanceInch = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.SmartCodeDeveloperControl1.TextDistanceMilli = new decimal(new int[] {
            0,
            0,
            0,
            0});
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(286, 206);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Save";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(394, 266);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.SmartCodeDeveloperControl1);
            this.Name = "Form1";
            this.Text = "VC Demo Project - Saving Image Files";
            this.ResumeLayout(false);

        }

        private void button1_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog saveFileDialog1 = new SaveFileDialog())
            {
                saveFileDialog1.Filter = "Windows Metafiles (*.wmf)|*.wmf|Portable Network Graphics  (*.png)|*.png";
                saveFileDialog1.FilterIndex = 0;
                // Cancel or closing the dialog leaves without writing anything.
                if (saveFileDialog1.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                // FilterIndex is one-based after the dialog closes: 1 is the .wmf entry and calls
                // SaveMetafile, while any other value, such as 2 for the .png entry, writes a PNG.
                switch (saveFileDialog1.FilterIndex)
                {
                    case 1:
                        this.SmartCodeDeveloperControl1.SaveMetafile(saveFileDialog1.FileName);
                        break;
                    default:
                        this.SmartCodeDeveloperControl1.SaveImageAs(saveFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Png);
                        break;
                }
            }
        }
    }
}
