/*
 * Runs the utility methods once from the command line: it turns the DICOM date and time arguments
 * into one string, reads its date back, prints a UID built on a fixed prefix, then writes
 * grayscale and 24-bit RGB PNG copies of the input image beside it.
 */
using log4net.Config;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace FenteRio.Example
{
    // Arguments: IMAGE DICOMDATE DICOMTIME
    class Program
    {
        static void Main(string[] args)
        {
            BasicConfigurator.Configure();

            var datetime = Utilities.GetDatetimeString(args[1], args[2]);
            Console.WriteLine(datetime);
            try
            {
                // Only the part before the space is parsed, so "15/03/2024 14:30:15" prints as
                // 2024-03-15; a FormatException is printed and the run goes on.
                Console.WriteLine(Utilities.GetDateFromString(datetime.Split(' ')[0]).ToString("yyyy-MM-dd"));
            }
            catch (FormatException ex)
            {
                Console.WriteLine(ex.Message);
            }

            Console.WriteLine(Utilities.GenerateInstanceUID("1.2.3.4.5."));

            // The stem keeps the folder and drops the extension, so scan.jpg yields scan-gray.png
            // and scan-rgb24.png.
            var stem = Path.ChangeExtension(args[0], null);
            using (var image = new Bitmap(args[0]))
            {
                Save(Utilities.MakeGrayscale(image), stem + "-gray.png");
                Save(Utilities.MakeColor24bppRGB(image, image.Width, image.Height), stem + "-rgb24.png");
            }
        }

        static void Save(Bitmap bitmap, string path)
        {
            // Save owns the bitmap and disposes it once written, so callers pass bitmaps made just
            // for it.
            using (bitmap)
            {
                bitmap.Save(path, ImageFormat.Png);
            }
            Console.WriteLine(path);
        }
    }
}
