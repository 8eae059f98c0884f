using Stubs.Printers;
using System;

namespace Manager.KodakHandlers
{
    public static class KodakHandler
    {
        /// <summary>
        /// Reads the prints left on the printer's media.
        /// </summary>
        public static KodakResult Check()
        {
            try
            {
                PhotoPrinter printer = KodakPrinter.Find();
                if (printer == null)
                    return new KodakResult { Success = false, Message = "Kodak yazıcı bulunamadı.", Count = 0 };

                return new KodakResult { Success = true, Message = "", Count = printer.MediaCount };
            }
            catch (Exception ex)
            {
                return new KodakResult { Success = false, Message = $"Kodak yazıcı hatası: {ex.Message}", Count = 0 };
            }
        }

        /// <summary>
        /// Prints the image copies times; isCut asks the printer to cut each sheet in two. The
        /// callers hand over the sheet already turned a quarter for the Kodak's feed.
        /// </summary>
        public static KodakResult Print(string imagePath, int copies, bool isCut)
        {
            try
            {
                PhotoPrinter printer = KodakPrinter.Find();
                if (printer == null)
                    return new KodakResult { Success = false, Message = "Kodak yazıcı bulunamadı.", Count = 0 };

                printer.Print(imagePath, copies, isCut);
                return new KodakResult { Success = true, Message = "", Count = printer.MediaCount };
            }
            catch (Exception ex)
            {
                return new KodakResult { Success = false, Message = $"Kodak yazdırma hatası: {ex.Message}", Count = 0 };
            }
        }
    }

    public class KodakResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public int Count { get; set; }
    }
}
