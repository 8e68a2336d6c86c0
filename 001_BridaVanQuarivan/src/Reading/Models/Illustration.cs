/*
 * SQLite row for one illustration in a chapter, with a placement and a size for each of four
 * targets. HasWidth, GetWidth, HasHeight and GetHeight all pick the target the same way: macOS,
 * then UWP, then a tablet idiom, and every other device falls back to the phone values. The Has
 * methods treat a stored size of zero as unset.
 */
using SQLite;
using System;
using Xamarin.Essentials;

namespace BridaVan.Quarivan.Reading.Models
{
    public class Illustration
    {
        [PrimaryKeyAttribute]
        public Guid ID { get; set; }

        [IndexedAttribute]
        public Guid ChapterId { get; set; }

        /// <summary>
        /// Image file name; DeviceStorage uses it both for the download URL and for the local file
        /// name.
        /// </summary>
        public string File { get; set; }

        public int Index { get; set; }

        public string Phone { get; set; }
        public double Phone_Width { get; set; }
        public double Phone_Height { get; set; }

        public string Tablet { get; set; }
        public double Tablet_Width { get; set; }
        public double Tablet_Height { get; set; }

        public string Windows { get; set; }
        public double Windows_Width { get; set; }
        public double Windows_Height { get; set; }

        public string Mac { get; set; }
        public double Mac_Width { get; set; }
        public double Mac_Height { get; set; }

        public bool HasWidth()
        {
            if (DeviceInfo.Platform == DevicePlatform.macOS)
                return Mac_Width != 0;

            if (DeviceInfo.Platform == DevicePlatform.UWP)
                return Windows_Width != 0;

            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                return Tablet_Width != 0;

            return Phone_Width != 0;
        }

        public double GetWidth()
        {
            double width = 0;

            if (DeviceInfo.Platform == DevicePlatform.macOS)
                width = Mac_Width;
            else if (DeviceInfo.Platform == DevicePlatform.UWP)
                width = Windows_Width;
            else if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                width = Tablet_Width;
            else
            {
                width = Phone_Width;
            }

            // A value below 1 is a fraction of the main display's width in pixels, e.g. 0.5 on a
            // 1080-wide screen gives 540. A value of 0 gives 0, and 1 or more is returned as
            // stored.
            if (width < 1)
                return DeviceDisplay.MainDisplayInfo.Width * width;

            return width;
        }

        public bool HasHeight()
        {
            if (DeviceInfo.Platform == DevicePlatform.macOS)
                return Mac_Height != 0;

            if (DeviceInfo.Platform == DevicePlatform.UWP)
                return Windows_Height != 0;

            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                return Tablet_Height != 0;

            return Phone_Height != 0;
        }

        public double GetHeight()
        {
            double height = 0;

            if (DeviceInfo.Platform == DevicePlatform.macOS)
                height = Mac_Height;
            else if (DeviceInfo.Platform == DevicePlatform.UWP)
                height = Windows_Height;
            else if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                height = Tablet_Height;
            else
            {
                height = Phone_Height;
            }

            // Same rule against the display height, e.g. 0.25 on a 1920-high screen gives 480.
            if (height < 1)
                return DeviceDisplay.MainDisplayInfo.Height * height;

            return height;
        }

    }
}
