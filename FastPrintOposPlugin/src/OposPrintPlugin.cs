/*
 * Prints an image given by the host on an OPOS receipt printer. Print converts the stored bitmap
 * using settings loaded fresh on each call, writes the result to a temporary BMP file, then opens
 * a printer session that prints that file. The temporary file is deleted afterwards whether
 * printing succeeds or fails.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace FastPrintOposPlugin
{
    public sealed class OposPrintPlugin : PluginBaseDLL.FastPrintPrintClass
    {
        private Bitmap bitmap;

        public override string Name => "OPOSレシートプリンタ";

        /// <summary>
        /// Write-only: the image is held until Print, which throws if none was ever set.
        /// </summary>
        public override Bitmap Bitmap
        {
            set { bitmap = value; }
        }

        public override void Print()
        {
            if (bitmap == null)
            {
                throw new InvalidOperationException("印刷画像が設定されていません。");
            }

            var settings = OposSettings.Load();
            // The GUID gives each call its own file name, so overlapping prints do not overwrite
            // each other's image.
            string tempPath = Path.Combine(Path.GetTempPath(), "FastPrint-" + Guid.NewGuid().ToString("N") + ".bmp");

            try
            {
                using (var printBitmap = ReceiptImageConverter.Convert(bitmap, settings))
                {
                    printBitmap.Save(tempPath, ImageFormat.Bmp);
                }

                using (var session = new OposPrinterSession())
                {
                    session.Open(settings);
                    session.PrintBitmap(tempPath, settings);
                }
            }
            finally
            {
                // Errors while deleting are swallowed so that a cleanup failure neither hides a
                // print exception nor turns a successful print into a failure.
                try
                {
                    if (File.Exists(tempPath)) File.Delete(tempPath);
                }
                catch
                {
                }
            }
        }

        public override void SettingWindow()
        {
            using (var form = new OposSettingsForm(OposSettings.Load()))
            {
                form.ShowDialog();
            }
        }
    }
}
