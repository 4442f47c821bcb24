using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using FastPrintOposPlugin;
using Xunit;

namespace FastPrint.Tests
{
    /// <summary>
    /// OposPrinterSession の printer フィールドへ差し込む、呼び出しを記録する偽プリンタ
    /// </summary>
    public class FakePosPrinter
    {
        public List<string> Calls { get; } = new List<string>();

        public int Result { get; set; }

        public int ResultCodeExtended { get; set; }

        public int PrintBitmap(int station, string fileName, int width, int alignment)
        {
            Calls.Add($"PrintBitmap {station} {fileName} {width} {alignment}");
            return Result;
        }

        public int PrintNormal(int station, string data)
        {
            Calls.Add($"PrintNormal {station} {data.Replace("\n", "LF")}");
            return Result;
        }

        public int CutPaper(int percentage)
        {
            Calls.Add($"CutPaper {percentage}");
            return Result;
        }
    }

    public class OposPluginTests
    {
        [Fact]
        public void PluginPrintWithoutLogicalNameFailsAndLeavesNoTempFile()
        {
            new OposSettings().Save();
            var plugin = new PluginManager().LoadFromDirectory(FastPrintTests.CopyPluginToNewFolder()).Plugins[0];

            using (var bitmap = new Bitmap(40, 20))
            {
                var ex = Assert.Throws<InvalidOperationException>(() => PrintTarget.ForPlugin(plugin).Print(bitmap));
                Assert.Contains("論理デバイス名", ex.Message);
            }
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "FastPrint-*.bmp"));
        }

        [Fact]
        public void SavedSettingsComeBackFromLoad()
        {
            new OposSettings
            {
                LogicalName = "Receipt",
                ClaimTimeoutMilliseconds = 2500,
                Alignment = BitmapAlignment.Right,
                PrintWidthDots = 576,
                FeedLines = 0,
                CutPaper = false,
                CutPercentage = 90
            }.Save();

            var loaded = OposSettings.Load();

            Assert.Equal("Receipt", loaded.LogicalName);
            Assert.Equal(2500, loaded.ClaimTimeoutMilliseconds);
            Assert.Equal(BitmapAlignment.Right, loaded.Alignment);
            Assert.Equal(576, loaded.PrintWidthDots);
            Assert.Equal(0, loaded.FeedLines);
            Assert.False(loaded.CutPaper);
            Assert.Equal(90, loaded.CutPercentage);
        }

        [Fact]
        public void ConverterScalesToPrintWidthInBlackAndWhite()
        {
            using (var source = new Bitmap(1000, 500))
            {
                using (var g = Graphics.FromImage(source))
                using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(
                    new Rectangle(0, 0, 1000, 500), Color.Black, Color.White, 0f))
                {
                    g.FillRectangle(brush, 0, 0, 1000, 500);
                }

                using (var result = ReceiptImageConverter.Convert(source, new OposSettings { PrintWidthDots = 200 }))
                {
                    Assert.Equal(new Size(200, 100), result.Size);
                    for (int x = 0; x < result.Width; x++)
                    {
                        Assert.Contains(result.GetPixel(x, 50).ToArgb(), new[] { Color.Black.ToArgb(), Color.White.ToArgb() });
                    }
                    Assert.Equal(Color.Black.ToArgb(), result.GetPixel(10, 50).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), result.GetPixel(190, 50).ToArgb());
                }
                Assert.Equal(new Size(1000, 500), source.Size);
            }
        }

        private static FakePosPrinter SessionWithFake(out OposPrinterSession session)
        {
            var fake = new FakePosPrinter();
            session = new OposPrinterSession();
            typeof(OposPrinterSession).GetField("printer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(session, fake);
            return fake;
        }

        [Theory]
        [InlineData(BitmapAlignment.Right, 3, true, new[] { "PrintBitmap 2 r.bmp -11 -3", "PrintNormal 2 LFLFLF", "CutPaper 90" })]
        [InlineData(BitmapAlignment.Left, 0, false, new[] { "PrintBitmap 2 r.bmp -11 -1" })]
        public void SessionPrintsBitmapFeedsAndCuts(BitmapAlignment alignment, int feedLines, bool cutPaper, string[] expected)
        {
            var fake = SessionWithFake(out var session);

            session.PrintBitmap("r.bmp", new OposSettings
            {
                Alignment = alignment,
                FeedLines = feedLines,
                CutPaper = cutPaper,
                CutPercentage = 90
            });

            Assert.Equal(expected, fake.Calls);
        }

        [Fact]
        public void SessionFailureReportsExtendedResultCode()
        {
            var fake = SessionWithFake(out var session);
            fake.Result = 111;
            fake.ResultCodeExtended = 42;

            var ex = Assert.Throws<InvalidOperationException>(() => session.PrintBitmap("r.bmp", new OposSettings()));

            Assert.Contains("PrintBitmap", ex.Message);
            Assert.Contains("ResultCode=111, ResultCodeExtended=42", ex.Message);
        }
    }
}
