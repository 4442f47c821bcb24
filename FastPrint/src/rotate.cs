/*
 * Turns landscape bitmaps into portrait by rotating a copy 90 degrees clockwise; the caller owns
 * the returned bitmap.
 */
using System;
using System.Drawing;

namespace FastPrint
{
    /// <summary>
    /// 回転クラス
    /// </summary>
    internal class rotate
    {
        /// <summary>
        /// ビットマップを90度回転(横幅が高さより大きい場合のみ)
        /// </summary>
        /// <param name="source">ビットマップ</param>
        /// <returns>回転後ビットマップ</returns>
        public static Bitmap rotateBitmap(Bitmap source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Example: 800×600 becomes 600×800; square and portrait images come back as unrotated
            // copies, never the source itself.
            if (source.Width > source.Height)
            {
                Bitmap rotatedBitmap = (Bitmap)source.Clone();
                rotatedBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                return rotatedBitmap;
            }

            return (Bitmap)source.Clone();
        }
    }
}
