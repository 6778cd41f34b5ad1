/*
 * Checks the Utilities helpers against fixed inputs: formatting of DICOM date and time strings,
 * parsing of day/month/year text, grayscale and 24-bit RGB conversion, and the shape of generated
 * instance UIDs. The pixel tests build one- or two-pixel bitmaps whose expected outputs are worked
 * out by hand. The 16-bit grayscale test runs only outside Mono.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using Xunit;

namespace FenteRio.Tests
{
    public class UtilitiesTests
    {
        // libgdiplus answers NotImplemented to new Bitmap(w, h, PixelFormat.Format16bppGrayScale).
        public class WindowsGdiPlusFactAttribute : FactAttribute
        {
            public WindowsGdiPlusFactAttribute()
            {
                // The Mono.Runtime type exists only under Mono, so finding it marks a run on
                // libgdiplus.
                if (Type.GetType("Mono.Runtime") != null)
                {
                    Skip = "libgdiplus can't create a Format16bppGrayScale bitmap under Mono";
                }
            }
        }

        /// <summary>
        /// One weighting consistent with the 120 asserted below is 0.3·200 + 0.59·100 + 0.11·10 =
        /// 120.1.
        /// </summary>
        static Bitmap OnePixel()
        {
            var bitmap = new Bitmap(1, 1, PixelFormat.Format32bppArgb);
            bitmap.SetPixel(0, 0, Color.FromArgb(200, 100, 10));
            return bitmap;
        }

        /// <summary>
        /// Fractional seconds are dropped; a seven-character date is left out; a four-digit time
        /// keeps the date and its trailing space; a null date gives an empty string even with a
        /// valid time.
        /// </summary>
        [Theory]
        [InlineData("20240315", "143015.123", "15/03/2024 14:30:15")]
        [InlineData("2024031", "143015", "14:30:15")]
        [InlineData("20240315", "1430", "15/03/2024 ")]
        [InlineData(null, "143015", "")]
        public void GetDatetimeString_FormatsDateAndTime(string date, string time, string expected)
        {
            Assert.Equal(expected, Utilities.GetDatetimeString(date, time));
        }

        [Fact]
        public void GetDateFromString_ReadsDayMonthYear()
        {
            Assert.Equal(new DateTime(2024, 3, 15, 0, 0, 0), Utilities.GetDateFromString("15/03/2024"));
        }

        [Theory]
        [InlineData("15-03-2024")]
        [InlineData("aa/03/2024")]
        [InlineData("31/02/2024")]
        public void GetDateFromString_RejectsOtherText(string text)
        {
            Assert.Throws<FormatException>(() => Utilities.GetDateFromString(text));
        }

        [Fact]
        public void MakeGrayscale_WeighsRedGreenBlue()
        {
            using (var source = OnePixel())
            using (var gray = Utilities.MakeGrayscale(source))
            {
                Assert.Equal(source.Size, gray.Size);
                var pixel = gray.GetPixel(0, 0);
                Assert.Equal(new[] { 120, 120, 120 }, new int[] { pixel.R, pixel.G, pixel.B });
            }
        }

        [WindowsGdiPlusFact]
        public void MakeGrayscale16bpp_WritesGrayToLowByte()
        {
            using (var source = OnePixel())
            using (var gray = Utilities.MakeGrayscale16bpp(source, 1, 1))
            {
                var data = gray.LockBits(new Rectangle(0, 0, 1, 1), ImageLockMode.ReadOnly, PixelFormat.Format16bppGrayScale);
                // ReadByte takes the pixel's first byte, the low byte on little-endian hosts, so
                // 120 there means the gray value was stored unscaled.
                var low = System.Runtime.InteropServices.Marshal.ReadByte(data.Scan0);
                gray.UnlockBits(data);
                Assert.Equal(120, low);
            }
        }

        [Fact]
        public void MakeColor24bppRGB_CopiesCropsAndPads()
        {
            // A 1x2 source lets one call pad it to 2x2 and another crop it to 1x1.
            using (var source = new Bitmap(1, 2, PixelFormat.Format32bppArgb))
            {
                source.SetPixel(0, 0, Color.FromArgb(200, 100, 10));
                source.SetPixel(0, 1, Color.FromArgb(1, 2, 3));
                using (var padded = Utilities.MakeColor24bppRGB(source, 2, 2))
                using (var cropped = Utilities.MakeColor24bppRGB(source, 1, 1))
                {
                    Assert.Equal(PixelFormat.Format24bppRgb, padded.PixelFormat);
                    Assert.Equal(PixelFormat.Format24bppRgb, cropped.PixelFormat);
                    Assert.Equal(new Size(2, 2), padded.Size);
                    Assert.Equal(new Size(1, 1), cropped.Size);
                    Assert.Equal(Color.FromArgb(200, 100, 10).ToArgb(), padded.GetPixel(0, 0).ToArgb());
                    Assert.Equal(Color.FromArgb(200, 100, 10).ToArgb(), cropped.GetPixel(0, 0).ToArgb());
                    // The second source row must survive padding unchanged.
                    Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), padded.GetPixel(0, 1).ToArgb());
                    // Column 1 lies outside the one-pixel-wide source, so the padding must come
                    // out black.
                    Assert.Equal(Color.Black.ToArgb(), padded.GetPixel(1, 0).ToArgb());
                }
            }
        }

        [Fact]
        public void GenerateInstanceUID_IsPrefixDateTimestampAndRandomDigits()
        {
            // A UID component may not begin with a zero; a hundred draws catch a first digit of 0.
            for (int i = 0; i < 100; i++)
            {
                // The pattern is the prefix, eight date digits run straight into a fourteen-digit
                // timestamp, a dot, and four random digits with no leading zero.
                Assert.Matches(new Regex(@"^1\.2\.3\.\d{8}\d{14}\.[1-9]\d{3}$"), Utilities.GenerateInstanceUID("1.2.3."));
            }
            // 01:00 on 2024-03-15 gives 240315 followed by 3,600,000 milliseconds since midnight
            // padded to eight digits.
            Assert.Equal("24031503600000", Utilities.GetTimestampInDay(new DateTime(2024, 3, 15, 1, 0, 0, 0)));
        }
    }
}
