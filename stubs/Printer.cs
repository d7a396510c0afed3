// Stand-in for the printer, a device this machine lacks: each job is kept as a PDF file in a spool folder.
using System;
using System.IO;

namespace Printing
{
    public static class Printer
    {
        /// <summary>
        /// Where jobs are kept.
        /// </summary>
        public static string SpoolFolder { get; set; } = Path.Combine(Path.GetTempPath(), "printer-spool");

        /// <summary>
        /// Keeps the job as a PDF file in SpoolFolder and returns its path.
        /// </summary>
        public static string Print(string jobName, byte[] pdf)
        {
            Directory.CreateDirectory(SpoolFolder);
            string path = Path.Combine(SpoolFolder, $"{jobName}-{Guid.NewGuid():N}.pdf");
            File.WriteAllBytes(path, pdf);
            return path;
        }
    }
}
