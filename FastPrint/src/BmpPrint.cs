/*
 * Prints a single bitmap on a named printer through a PrintDocument, scaling it to fit the page
 * margins and centring it. StartPrint stores the bitmap in a field that OnPrintPage reads when the
 * print engine raises PrintPage, so the field must be set before Print is called. When printing
 * throws, a task dialog offers to retry, cancel or open the printer list, and a retry calls
 * StartPrint again with the same inputs.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows;

namespace FastPrint
{

    /// <summary>
    /// 画像印刷クラス
    /// </summary>
    internal class BmpPrint
    {
        /// <summary>
        /// Image read by OnPrintPage; set by StartPrint for each print job.
        /// </summary>
        private Bitmap _bitmap;
        /// <summary>
        /// 印刷を開始
        /// </summary>
        /// <param name="bitmap">印刷する画像</param>
        /// <param name="PrinterName">印刷対象プリンタ名</param>
        /// <returns>成功したかどうか</returns>
        public bool StartPrint(Bitmap bitmap, string PrinterName)
        {
            _bitmap = bitmap;
            // Exception text is captured in the catch blocks and used only after the PrintDocument
            // is disposed, so the dialog appears with no print job still open.
            string ExceptionMessage = null, ExceptionDetails = null, ExceptionCaption = null;
            bool RetryPrint = false, OpenDevicesAndPrinters = false;
            using (PrintDocument pd = new PrintDocument())
            {
                pd.PrintPage += new PrintPageEventHandler(this.OnPrintPage);
                pd.PrinterSettings.PrinterName = PrinterName;
                try
                {
                    // Success returns true straight away and skips the dialog.
                    pd.Print();
                    return true;
                }
                catch (InvalidPrinterException e)
                {
                    ExceptionCaption = "指定されたプリンタが無効、または存在しません";
                    ExceptionDetails = e.ToString();
                    ExceptionMessage = e.Message;
                }
                catch (Exception e)
                {
                    ExceptionCaption = "印刷実行時に例外が発生しました";
                    ExceptionDetails = e.ToString();
                    ExceptionMessage = e.Message;
                }
            }
            if (ExceptionCaption != null)
            {
                using (var Dialog = new Ookii.Dialogs.WinForms.TaskDialog())
                {
                    Dialog.WindowTitle = "印刷";
                    Dialog.MainInstruction = "印刷に失敗しました";
                    Dialog.Content = ExceptionCaption + "\r\nメッセージ:" + ExceptionMessage;
                    Dialog.ButtonStyle = Ookii.Dialogs.WinForms.TaskDialogButtonStyle.CommandLinks;
                    Dialog.MainIcon = Ookii.Dialogs.WinForms.TaskDialogIcon.Error;
                    Dialog.ExpandedInformation = "例外の詳細:\r\n" + ExceptionDetails;
                    var RetryButton = new Ookii.Dialogs.WinForms.TaskDialogButton("印刷を再試行");
                    var CancelButton = new Ookii.Dialogs.WinForms.TaskDialogButton("印刷をキャンセル");
                    var DevicesPrintersButton = new Ookii.Dialogs.WinForms.TaskDialogButton("デバイスとプリンタを開く");
                    Dialog.Buttons.Add(RetryButton);
                    Dialog.Buttons.Add(CancelButton);
                    Dialog.Buttons.Add(DevicesPrintersButton);
                    // Closing the dialog or choosing cancel leaves both flags false, so the method
                    // returns false.
                    var NextAction = Dialog.ShowDialog();
                    if (NextAction == RetryButton)
                    {
                        RetryPrint = true;
                    }
                    else if (NextAction == DevicesPrintersButton)
                    {
                        OpenDevicesAndPrinters = true;
                    }
                }
            }
            if (RetryPrint)
            {
                // Retry recurses with no limit, showing the dialog again on each failure, and
                // returns the result of the last attempt.
                return StartPrint(_bitmap, PrinterName);
            }
            else if (OpenDevicesAndPrinters)
            {
                System.Diagnostics.Process.Start("explorer.exe", "shell:::{A8A91A66-3A7D-4424-8D24-04E180695C7A}");
                return false;
            }
            return false;
        }

        private void OnPrintPage(object sender, PrintPageEventArgs e)
        {
            Rectangle marginBounds = e.MarginBounds;

            // 比率を維持したまま、marginBoundsに収まるサイズを計算
            float scale = Math.Min(
                (float)marginBounds.Width / _bitmap.Width,
                (float)marginBounds.Height / _bitmap.Height
            );

            // Example: margins 700×1000 and a 1400×1000 image give scale min(0.5, 1.0) = 0.5, so
            // it is drawn at 700×500; the casts truncate any fraction.
            int drawWidth = (int)(_bitmap.Width * scale);
            int drawHeight = (int)(_bitmap.Height * scale);

            // marginBoundsの中央に配置
            int x = marginBounds.Left + (marginBounds.Width - drawWidth) / 2;
            // Continuing the example, the 500-high drawing sits (1000 - 500) / 2 = 250 below the
            // top margin, while x stays at the left margin.
            int y = marginBounds.Top + (marginBounds.Height - drawHeight) / 2;

            e.Graphics.DrawImage(_bitmap, x, y, drawWidth, drawHeight);
            // One page per job.
            e.HasMorePages = false;
        }
    }
}
