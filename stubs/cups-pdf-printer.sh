#!/usr/bin/env bash
# Stand-in printer: starts CUPS when it is not running and adds the CUPS-PDF queue FastPrintPDF,
# so that FastPrint lists it as a printer and each print lands as a PDF in ~/PDF.
set -e
if ! lpstat -r | grep -q "is running"; then
    cupsd
    for _ in $(seq 50); do lpstat -r | grep -q "is running" && break; sleep 0.2; done
fi
lpadmin -p FastPrintPDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpstat -p FastPrintPDF
