using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using FastPrintOposPlugin;
using Xunit;

namespace FastPrint.Tests
{
    public class FastPrintTests
    {
        /// <summary>
        /// stubs/cups-pdf-printer.sh が追加するCUPS-PDFキュー
        /// </summary>
        private const string PdfPrinterName = "FastPrintPDF";

        internal static string CopyPluginToNewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "FastPrintTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string pluginPath = typeof(OposPrintPlugin).Assembly.Location;
            File.Copy(pluginPath, Path.Combine(folder, Path.GetFileName(pluginPath)));
            return folder;
        }

        [Fact]
        public void PrinterTargetPrintsLandscapeImageToPdf()
        {
            string pdfFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            var started = DateTime.Now.AddSeconds(-1);
            using (var landscape = new Bitmap(300, 100))
            {
                Assert.True(PrintTarget.ForPrinter(PdfPrinterName).Print(landscape));
            }

            var watch = Stopwatch.StartNew();
            while (!(Directory.Exists(pdfFolder)
                     && Directory.GetFiles(pdfFolder, "*.pdf").Any(file => File.GetLastWriteTime(file) >= started))
                   && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(200);
            }
            Assert.Contains(Directory.GetFiles(pdfFolder, "*.pdf"), file => File.GetLastWriteTime(file) >= started);
        }

        [Fact]
        public void PluginManagerLoadsPluginsAndReportsBadFiles()
        {
            string folder = CopyPluginToNewFolder();
            File.WriteAllText(Path.Combine(folder, "broken.dll"), "not an assembly");

            var result = new PluginManager().LoadFromDirectory(folder);

            var plugin = Assert.Single(result.Plugins);
            Assert.Equal("OPOSレシートプリンタ", plugin.Name);
            Assert.StartsWith("broken.dll: ", Assert.Single(result.Errors));

            var missing = new PluginManager().LoadFromDirectory(Path.Combine(folder, "missing"));
            Assert.Empty(missing.Plugins);
            Assert.Empty(missing.Errors);
        }

        [Fact]
        public void MatchesSavedValueAcceptsIdAndLegacyFileName()
        {
            var descriptor = new PluginDescriptor(
                "OPOS", Path.Combine("Plugins", "FastPrintOposPlugin.dll"), typeof(OposPrintPlugin).FullName, new OposPrintPlugin());
            var target = PrintTarget.ForPlugin(descriptor);

            Assert.True(target.MatchesSavedValue("plugin:FastPrintOposPlugin.dll:FastPrintOposPlugin.OposPrintPlugin"));
            Assert.True(target.MatchesSavedValue("fastprintopospluGIN.DLL"));
            Assert.False(target.MatchesSavedValue(" "));
        }

        [Fact]
        public void RotateTurnsOnlyLandscapeImages()
        {
            using (var landscape = new Bitmap(30, 10))
            using (var portrait = new Bitmap(10, 30))
            using (var turned = rotate.rotateBitmap(landscape))
            using (var kept = rotate.rotateBitmap(portrait))
            {
                Assert.Equal(new Size(10, 30), turned.Size);
                Assert.Equal(new Size(10, 30), kept.Size);
                Assert.Equal(new Size(30, 10), landscape.Size);
            }
        }
    }
}
