// Stand-in for the kiosk's DNP and Kodak photo printers and their drivers. A printer is attached
// only while its environment variable (SELFUI_DNP_PRINTER, SELFUI_KODAK_PRINTER) holds its media
// count. The count lives in that variable, so each print takes its copies off it there; each job
// printed (file, copies, cut) is kept in Jobs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Stubs.Printers
{
    public class PrintJob
    {
        public string File { get; set; }
        public int Copies { get; set; }
        public bool Cut { get; set; }
    }

    public class PhotoPrinter
    {
        private readonly string _variable;

        public List<PrintJob> Jobs { get; } = new List<PrintJob>();

        internal PhotoPrinter(string variable)
        {
            _variable = variable;
        }

        internal bool IsAttached => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(_variable));

        /// <summary>Prints left on the loaded media.</summary>
        public int MediaCount
        {
            get
            {
                string value = Environment.GetEnvironmentVariable(_variable);
                if (string.IsNullOrEmpty(value))
                    throw new IOException("The printer is not attached.");
                return int.Parse(value, CultureInfo.InvariantCulture);
            }
        }

        public void Print(string file, int copies, bool cut)
        {
            int count = MediaCount;
            if (!System.IO.File.Exists(file))
                throw new FileNotFoundException("The print file does not exist.", file);
            if (copies > count)
                throw new IOException($"Out of media: {count} left, {copies} asked.");

            Environment.SetEnvironmentVariable(_variable, (count - copies).ToString(CultureInfo.InvariantCulture));
            Jobs.Add(new PrintJob { File = file, Copies = copies, Cut = cut });
        }
    }

    public static class DnpPrinter
    {
        private static readonly PhotoPrinter Device = new PhotoPrinter("SELFUI_DNP_PRINTER");

        /// <summary>The attached DNP printer, or null when none is attached.</summary>
        public static PhotoPrinter Find() => Device.IsAttached ? Device : null;
    }

    public static class KodakPrinter
    {
        private static readonly PhotoPrinter Device = new PhotoPrinter("SELFUI_KODAK_PRINTER");

        /// <summary>The attached Kodak printer, or null when none is attached.</summary>
        public static PhotoPrinter Find() => Device.IsAttached ? Device : null;
    }
}
