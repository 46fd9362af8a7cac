/*
 * Sends a file's bytes unchanged to a Windows printer queue through the spooler API in
 * winspool.drv. Print opens the printer, then starts a RAW document and a single page. It writes
 * the whole buffer in one call and then ends the page and the document. Once the printer handle
 * has been opened, it is closed in every case.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace CustomMediaTool3
{
    /// <summary>
    /// ファイルの内容をそのままプリンタへ送る(印刷スプーラーの RAW 印刷)
    /// </summary>
    public class PrintRaw
    {
        /// <summary>
        /// Mirrors the level-1 document info structure that StartDocPrinter expects, so field order
        /// and Unicode strings must match it. Leaving pOutputFile null sends the job to the printer
        /// itself.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DocInfo
        {
            public string pDocName;
            public string pOutputFile;
            public string pDatatype;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);
        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In] DocInfo pDocInfo);
        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);
        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);
        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);
        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

        /// <summary>
        /// 印刷する
        /// </summary>
        /// <param name="printerName">プリンタ名</param>
        /// <param name="path">送るファイル</param>
        /// <returns>すべて送れたら true</returns>
        public bool Print(string printerName, string path)
        {
            // The file is read before the printer is opened, so a missing file throws without
            // leaving a handle open.
            byte[] data = File.ReadAllBytes(path);
            IntPtr printer;
            if (!OpenPrinter(printerName, out printer, IntPtr.Zero))
            {
                return false;
            }
            bool result = false;
            try
            {
                if (StartDocPrinter(printer, 1, new DocInfo() { pDocName = Path.GetFileName(path), pDatatype = "RAW" }))
                {
                    if (StartPagePrinter(printer))
                    {
                        int written;
                        // Success needs both a true return and every byte written, for example
                        // 4096 of 4096; a short write gives false.
                        result = WritePrinter(printer, data, data.Length, out written) && written == data.Length;
                        EndPagePrinter(printer);
                    }
                    EndDocPrinter(printer);
                }
            }
            finally
            {
                ClosePrinter(printer);
            }
            return result;
        }
    }
}
