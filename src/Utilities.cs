/*
 * Static helpers for DICOM-style dates, bitmap conversion and instance UIDs. GetDatetimeString
 * turns DICOM date and time strings into a "DD/MM/YYYY HH:mm:ss" display form, and
 * GetDateFromString reads the date part of that form back into a DateTime. The bitmap methods lock
 * the source and target pixel buffers and copy only the area the two sizes share.
 * GenerateInstanceUID builds a UID from the current local time through GetTimestampInDay, then
 * adds digits from CreateRamdomString, which draws from a Random shared by every call.
 */
using Dicom;
using log4net;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;

namespace FenteRio
{
    public class Utilities
	{
		/// <summary>
		/// Reorders YYYYMMDD into DD/MM/YYYY followed by a space, and turns the first six
		/// characters of the time into HH:mm:ss, so "143005.123" gives "14:30:05". A date that is
		/// not exactly 8 characters, or a time shorter than 6, is left out. A null argument throws
		/// inside the try, which logs it as fatal and returns an empty string.
		/// </summary>
		public static string GetDatetimeString(string dicomDate, string dicomTime)
		{
			var log = LogManager.GetLogger("GetDatetimeString");
			try
			{
				var result = string.Empty;
				if (dicomDate != "" && dicomDate.Length == 8)
                {
                    result += $"{dicomDate.Substring(6, 2)}/{dicomDate.Substring(4, 2)}/{dicomDate.Substring(0, 4)} ";
                }
				if (dicomTime != "" && dicomTime.Length >= 6)
                {
                    result += $"{dicomTime.Substring(0, 2)}:{dicomTime.Substring(2, 2)}:{dicomTime.Substring(4, 2)}";
                }

                return result;
			}
			catch (Exception ex)
			{
				log.Fatal("Exception: ", ex);
			}

			return string.Empty;
		}

		/// <summary>
		/// Expects day/month/year, the reverse of the date part of GetDatetimeString. A string that
		/// still carries the time fails the year parse. Each failure becomes a FormatException: a
		/// wrong part count, a part that is not an integer, or a day or month out of range, such as
		/// 31/02, rejected by the DateTime constructor.
		/// </summary>
		public static DateTime GetDateFromString(string sDate)
		{
			var items = sDate.Split('/');
			if (items.Count() != 3)
			{
                throw new FormatException("Wrong DateTime format");
            }

            var day = items[0];
            var month = items[1];
            var year = items[2];

            var y = 0;
            var m = 0;
            var d = 0;

            if (!(int.TryParse(year, out y) && int.TryParse(month, out m) && int.TryParse(day, out d)))
            {
                throw new FormatException("Wrong DateTime format");
            }

            try
            {
                return new DateTime(y, m, d);
            }
            catch (Exception)
            {
                throw new FormatException("Wrong DateTime format");
            }
        }

        /// <summary>
        /// Each output channel is 0.3R + 0.59G + 0.11B, and alpha passes through unchanged. The
        /// result has the Bitmap constructor's default 32bpp ARGB format, at the size of the
        /// original.
        /// </summary>
        public static Bitmap MakeGrayscale(Bitmap original)
        {
            //create a blank bitmap the same size as original
            Bitmap newBitmap = new Bitmap(original.Width, original.Height);

            //get a graphics object from the new image
            using (Graphics g = Graphics.FromImage(newBitmap))
            {

                //create the grayscale ColorMatrix
                ColorMatrix colorMatrix = new ColorMatrix(
                   new float[][]
                   {
                     new float[] {.3f, .3f, .3f, 0, 0},
                     new float[] {.59f, .59f, .59f, 0, 0},
                     new float[] {.11f, .11f, .11f, 0, 0},
                     new float[] {0, 0, 0, 1, 0},
                     new float[] {0, 0, 0, 0, 1}
                   });

                //create some image attributes
                using (ImageAttributes attributes = new ImageAttributes())
                {
                    //set the color matrix attribute
                    attributes.SetColorMatrix(colorMatrix);

                    //draw the original image on the new image
                    //using the grayscale color matrix
                    g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height),
                                0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);
                }

            }
            return newBitmap;
        }

        /// <summary>
        /// Only the overlap of the two sizes is written. Any target pixel outside it keeps its
        /// freshly allocated content.
        /// </summary>
        public static Bitmap MakeGrayscale16bpp(Bitmap original, int nWidth, int nHeight)
        {
            //create a blank bitmap the same size as original
            Bitmap newBitmap = new Bitmap(nWidth, nHeight, PixelFormat.Format16bppGrayScale);

            BitmapData data1 = original.LockBits(new Rectangle(0, 0, original.Width, original.Height), ImageLockMode.ReadOnly, original.PixelFormat);
            BitmapData data2 = newBitmap.LockBits(new Rectangle(0, 0, nWidth, nHeight),
                   ImageLockMode.WriteOnly, PixelFormat.Format16bppGrayScale);

            unsafe
            {
                int src_pixel_size = 3;
                int dst_pixel_size = 2;
                // Other source formats are read as 3 bytes per pixel.
                if (original.PixelFormat == PixelFormat.Format32bppArgb || original.PixelFormat == PixelFormat.Format32bppPArgb || original.PixelFormat == PixelFormat.Format32bppRgb)
                {
                    src_pixel_size = 4;
                }

                int minw = Math.Min(original.Width, nWidth);
                int minh = Math.Min(original.Height, nHeight);
                for (int y = 0; y < minh; y++)
                {
                    // Each row starts at Scan0 plus y times Stride, because rows can be padded
                    // beyond width times pixel size.
                    byte* pSrc = (byte*)(data1.Scan0 + y * data1.Stride);
                    byte* pDst = (byte*)(data2.Scan0 + y * data2.Stride);
                    int offs = 0;
                    for (int x = 0; x < minw; x++)
                    {
                        // GDI+ stores pixels as B, G, R, so blue is weighted 0.11 and red 0.30.
                        // Blue 100, green 200 and red 50 give 11 + 118 + 15 = 144. The gray byte
                        // goes into the first of the two bytes of each 16-bit pixel.
                        byte bGray = (byte)(pSrc[0 + offs] * 0.11 + pSrc[1 + offs] * 0.59 + pSrc[2 + offs] * 0.30);
                        offs += src_pixel_size;
                        pDst[x * dst_pixel_size+0] = bGray;
                    }

                }
            }

            // Both bitmaps stay locked until these calls, so neither can be used elsewhere before
            // the method returns.
            newBitmap.UnlockBits(data2);
            original.UnlockBits(data1);
            return newBitmap;
        }

        /// <summary>
        /// Copies the first three bytes (B, G, R) of each source pixel, so a 32bpp source loses its
        /// alpha byte. The image is cropped or padded to the new size, not scaled.
        /// </summary>
        public static Bitmap MakeColor24bppRGB(Bitmap original, int nWidth, int nHeight)
        {
            int src_pixel_size = 3;
            int dst_pixel_size = 3;

            if (original.PixelFormat == PixelFormat.Format32bppArgb || original.PixelFormat == PixelFormat.Format32bppPArgb || original.PixelFormat == PixelFormat.Format32bppRgb)
            {
                src_pixel_size = 4;
            }

            //create a blank bitmap the same size as original
            Bitmap newBitmap = new Bitmap(nWidth, nHeight, PixelFormat.Format24bppRgb);
           
            BitmapData data1 = original.LockBits(new Rectangle(0, 0, original.Width, original.Height), ImageLockMode.ReadOnly, original.PixelFormat);
            BitmapData data2 = newBitmap.LockBits(new Rectangle(0, 0, nWidth, nHeight),
                   ImageLockMode.ReadWrite, newBitmap.PixelFormat);

            unsafe
            {
                int minw = Math.Min(original.Width, nWidth);
                int minh = Math.Min(original.Height, nHeight);
                for (int y = 0; y < minh; y++)
                {
                    byte* pSrc = (byte*)(data1.Scan0 + y * data1.Stride);
                    byte* pDst = (byte*)(data2.Scan0 + y * data2.Stride);
                    int offs1 = 0, offs2 = 0;
                    for (int x = 0; x < minw; x++)
                    {
                        pDst[offs2 + 0] = pSrc[offs1 + 0];
                        pDst[offs2 + 1] = pSrc[offs1 + 1];
                        pDst[offs2 + 2] = pSrc[offs1 + 2];
                        offs1 += src_pixel_size;
                        offs2 += dst_pixel_size;
                    }

                }
            }

            newBitmap.UnlockBits(data2);
            original.UnlockBits(data1);
            return newBitmap;
        }


        /// <summary>
        /// The prefix is joined straight to the date with no separator. The result is the prefix, 8
        /// date digits, 14 digits from GetTimestampInDay, a dot and 4 random digits.
        /// </summary>
        public static string GenerateInstanceUID(string prefix)
		{
			var now = DateTime.Now;

			return prefix + now.ToString("yyyyMMdd") + GetTimestampInDay(now) + "." + CreateRamdomString(4);
		}

		public static string GetTimestampInDay(DateTime value)
		{
			var millisecondsPerSecond = 1000;

			// The count of milliseconds since midnight. 14:30:05.123 gives 52205 seconds and
			// 52205123 ms.
			var sec = (value.Hour * 60 + value.Minute) * 60 + value.Second;
			var millisec = sec * millisecondsPerSecond + value.Millisecond;

			var number = millisec.ToString();
			// The largest value, 86399999, has 8 digits. Padding to 8 gives a fixed width, so
			// 00:00:01.500 becomes "00001500".
			number = "00000000" + number;
			number = number.Substring(number.Length - 8);

			return value.ToString("yyMMdd") + number;
		}

		// One Random serves every call: a new one per call is seeded from the clock, so calls made
		// in quick succession would return the same digits.
		private static readonly Random random = new Random();

		/// <summary>
		/// Random is not thread-safe, so the shared instance is only used under the lock.
		/// </summary>
		public static string CreateRamdomString(int outputLength)
		{
			string charList = "1234567890";

			StringBuilder result = new StringBuilder();
			// The first digit is drawn from 1-9 alone (charList ends with 0), as a UID component
			// may not begin with a zero.
			lock (random)
			{
				// The post-decrement runs the body outputLength times. A length of zero or less
				// returns an empty string.
				while (0 < outputLength--)
					result.Append(charList[random.Next(result.Length == 0 ? charList.Length - 1 : charList.Length)]);
			}

			return result.ToString();
		}
	}
}
