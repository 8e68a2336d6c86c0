// Stand-in for FFImageLoading's CachedImage: a Xamarin.Forms Image that keeps the caching and
// placeholder settings the pages give it. The image itself is loaded by Image from Source.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public TimeSpan? CacheDuration { get; set; }

        public bool DownsampleToViewSize { get; set; }

        public int RetryCount { get; set; }

        /// <summary>
        /// Milliseconds between retries.
        /// </summary>
        public int RetryDelay { get; set; }

        public bool? BitmapOptimizations { get; set; }

        public ImageSource LoadingPlaceholder { get; set; }

        public ImageSource ErrorPlaceholder { get; set; }
    }
}
