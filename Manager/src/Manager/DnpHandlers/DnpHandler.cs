/*
 * Wraps the DNP photo printer found through DnpPrinter.Find in two calls that never throw. Check
 * reads the count of prints left on the media, and Print sends an image and then reads that count
 * again. Every failure, a missing printer included, comes back as a DnpResult with Success false,
 * a Turkish message and Count 0, so callers branch on Success rather than catching exceptions.
 */
using Stubs.Printers;
using System;

namespace Manager.DnpHandlers
{
    public static class DnpHandler
    {
        /// <summary>
        /// Reads the prints left on the printer's media.
        /// </summary>
        public static DnpResult Check()
        {
            try
            {
                PhotoPrinter printer = DnpPrinter.Find();
                if (printer == null)
                    return new DnpResult { Success = false, Message = "DNP yazıcı bulunamadı.", Count = 0 };

                return new DnpResult { Success = true, Message = "", Count = printer.MediaCount };
            }
            catch (Exception ex)
            {
                return new DnpResult { Success = false, Message = $"DNP yazıcı hatası: {ex.Message}", Count = 0 };
            }
        }

        /// <summary>
        /// Prints the image copies times; isCut asks the printer to cut each sheet in two.
        /// </summary>
        public static DnpResult Print(string imagePath, int copies, bool isCut)
        {
            try
            {
                PhotoPrinter printer = DnpPrinter.Find();
                if (printer == null)
                    return new DnpResult { Success = false, Message = "DNP yazıcı bulunamadı.", Count = 0 };

                printer.Print(imagePath, copies, isCut);
                // Count is read only after Print returns, so the caller gets the media count the
                // printer reports once this job has been handed over.
                return new DnpResult { Success = true, Message = "", Count = printer.MediaCount };
            }
            catch (Exception ex)
            {
                return new DnpResult { Success = false, Message = $"DNP yazdırma hatası: {ex.Message}", Count = 0 };
            }
        }
    }

    /// <summary>
    /// Count is 0 on every failure, so an empty roll and an error look alike unless Success is
    /// checked too.
    /// </summary>
    public class DnpResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public int Count { get; set; }
    }
}
