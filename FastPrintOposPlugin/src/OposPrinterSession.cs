/*
 * Drives an OPOS receipt printer through its COM control, reached by late binding. Open creates
 * the control, opens the logical device, claims it and enables it, and PrintBitmap needs that to
 * have succeeded first. PrintBitmap prints a bitmap, optionally feeds lines and cuts. Every device
 * call goes through Check, which turns a nonzero result into an exception. Dispose undoes the
 * session in reverse order.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Runtime.InteropServices;

namespace FastPrintOposPlugin
{
    internal sealed class OposPrinterSession : IDisposable
    {
        private dynamic printer;
        /// <summary>
        /// Set only after each step succeeds, so Dispose undoes just what was actually done; a
        /// failed ClaimDevice still leaves the device to be closed.
        /// </summary>
        private bool opened;
        private bool claimed;

        public void Open(OposSettings settings)
        {
            if (string.IsNullOrWhiteSpace(settings.LogicalName))
            {
                throw new InvalidOperationException("OPOS論理デバイス名が設定されていません。");
            }

            var type = Type.GetTypeFromProgID("OPOS.POSPrinter", throwOnError: false);
            if (type == null)
            {
                throw new InvalidOperationException(
                    "OPOS POSPrinter Common Controlが登録されていません。OPOS ADKをインストールしてください。");
            }

            // Assigned before Open, so a failure from here on still lets Dispose release the COM
            // object.
            printer = Activator.CreateInstance(type);
            Check(printer.Open(settings.LogicalName.Trim()), "Open");
            opened = true;

            Check(printer.ClaimDevice(settings.ClaimTimeoutMilliseconds), "ClaimDevice");
            claimed = true;

            printer.DeviceEnabled = true;
        }

        public void PrintBitmap(string bitmapPath, OposSettings settings)
        {
            // Left maps to -1 and Right to -3; any other alignment value falls to -2.
            var alignment =
                settings.Alignment == BitmapAlignment.Left ? -1 :
                settings.Alignment == BitmapAlignment.Right ? -3 :
                -2;

            Check(
                printer.PrintBitmap(
                    2, // PTR_S_RECEIPT
                    bitmapPath,
                    -11, // PTR_BM_ASIS
                    alignment),
                "PrintBitmap");

            if (settings.FeedLines > 0)
            {
                Check(
                    printer.PrintNormal(
                        2, // PTR_S_RECEIPT
                        new string('\n', settings.FeedLines)),
                    "PrintNormal");
            }

            if (settings.CutPaper)
            {
                Check(
                    printer.CutPaper(settings.CutPercentage),
                    "CutPaper");
            }
        }

        private void Check(int result, string operation)
        {
            // Zero is the success code; any other value throws.
            if (result == 0)
            {
                return;
            }

            var detail = 0;
            try
            {
                // If reading the extended code fails, detail stays 0 and the original error is
                // still reported.
                detail = (int)printer.ResultCodeExtended;
            }
            catch
            {
            }

            throw new InvalidOperationException(
                $"OPOS {operation}に失敗しました。ResultCode={result}, ResultCodeExtended={detail}");
        }

        public void Dispose()
        {
            if (printer == null)
            {
                return;
            }

            // Each teardown step is isolated so one failure doesn't skip the rest.
            try
            {
                printer.DeviceEnabled = false;
            }
            catch
            {
            }

            if (claimed)
            {
                try
                {
                    printer.ReleaseDevice();
                }
                catch
                {
                }
            }

            if (opened)
            {
                try
                {
                    printer.Close();
                }
                catch
                {
                }
            }

            try
            {
                Marshal.FinalReleaseComObject(printer);
            }
            catch
            {
            }

            // Nulling makes a second Dispose return early.
            printer = null;
        }
    }
}
