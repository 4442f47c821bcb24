using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace FastPrintOposPlugin
{
    /// <summary>
    /// レシート印刷用画像変換クラス
    /// </summary>
    internal static class ReceiptImageConverter
    {
        /// <summary>
        /// 印字幅に合わせて縮尺し(比率は維持)、白黒2値にした新しいビットマップを返す
        /// </summary>
        /// <param name="source">元画像(変更しない)</param>
        /// <param name="settings">OPOS設定</param>
        /// <returns>変換後ビットマップ(呼び出し側で破棄)</returns>
        public static Bitmap Convert(Bitmap source, OposSettings settings)
        {
            int width = settings.PrintWidthDots;
            int height = Math.Max(1, (int)Math.Round((double)source.Height * width / source.Width));
            var result = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(result))
            {
                // 透明部分は白(用紙の色)として扱う
                g.Clear(Color.White);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(source, 0, 0, width, height);
            }

            var data = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            var pixels = new byte[data.Stride * height];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = y * data.Stride + x * 3;
                    // 中間の灰色より暗い画素は黒、それ以外は白(並びはB,G,R)
                    double luminance = 0.114 * pixels[i] + 0.587 * pixels[i + 1] + 0.299 * pixels[i + 2];
                    byte value = luminance < 128 ? (byte)0 : (byte)255;
                    pixels[i] = pixels[i + 1] = pixels[i + 2] = value;
                }
            }
            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            result.UnlockBits(data);
            return result;
        }
    }
}
