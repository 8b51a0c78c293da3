/*
 * Drives Form1 end to end: each test shows a new form, clicks its button1 and fills in the Save As
 * dialog from a timer, then inspects the fresh temporary folder that Save returns. PNG output is
 * decoded with ZXing's BarcodeReader and compared with the barcode control's Text, WMF output is
 * checked by its first bytes, and Cancel must leave the folder empty.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZXing;

namespace vcimage.Tests
{
    public class FormTests
    {
        // Shows the form, clicks Save and answers Mono's Save dialog from a timer: the file type at
        // typeIndex, the name "barcode" in a fresh folder, then the button named. Returns the folder.
        static string Save(Form1 form, int typeIndex, string button)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // A Forms timer ticks on this thread's message loop, so it can reach the dialog while
            // the PerformClick below has not yet returned.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Save As");
                // The dialog may not be open yet; the tick then returns and the timer tries again
                // 100 ms later.
                if (dialog == null)
                    return;
                // Stopping first keeps later ticks from acting on the same dialog a second time.
                timer.Stop();
                var boxes = dialog.Controls.OfType<ComboBox>().ToList();
                // The first combo box takes the file type, the second the file name; the tests
                // pass 1 for PNG and 0 for WMF.
                boxes[0].SelectedIndex = typeIndex;
                boxes[1].Text = Path.Combine(folder, "barcode");
                // First throws if no button carries the given text.
                dialog.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
            };
            form.Show();
            timer.Start();
            ((Button)form.Controls["button1"]).PerformClick();
            timer.Dispose();
            return folder;
        }

        [Fact]
        public void SaveAsPngWritesTheBarcode()
        {
            using (var form = new Form1())
            using (var bitmap = new Bitmap(Path.Combine(Save(form, 1, "Save"), "barcode.png")))
            {
                Assert.Equal("VC Demo Project - Saving Image Files", form.Text);
                Assert.Equal(ImageFormat.Png, bitmap.RawFormat);
                // With ?. a failed decode gives null, so the assertion fails instead of throwing.
                Assert.Equal(form.Controls["SmartCodeDeveloperControl1"].Text, new BarcodeReader().Decode(bitmap)?.Text);
            }
        }

        [Fact]
        public void SaveAsWmfWritesAPlaceableMetafile()
        {
            using (var form = new Form1())
            {
                byte[] file = File.ReadAllBytes(Path.Combine(Save(form, 0, "Save"), "barcode.wmf"));
                // Only the first four bytes of the file are compared.
                Assert.Equal(new byte[] { 0xD7, 0xCD, 0xC6, 0x9A }, file.Take(4));
            }
        }

        [Fact]
        public void CancelWritesNothingAndCloseDisposesTheControls()
        {
            // No using block here, because disposal is itself what the test checks.
            var form = new Form1();
            Assert.Empty(Directory.GetFiles(Save(form, 1, "Cancel")));
            Control barcode = form.Controls["SmartCodeDeveloperControl1"];
            form.Dispose();
            Assert.True(form.IsDisposed && barcode.IsDisposed);
        }
    }
}
