/*
 * Holds one shared set of named font sizes, chosen by platform when first used. On Android each
 * size equals its name; on every other platform each is two larger, so Ten is 12 and FiftyFive is
 * 57.
 */
using Xamarin.Forms;

namespace BridaVan.Quarivan.Client.Themes
{
    public class FontSize
    {
        private static FontSize _instance;
        public int Ten { get; private set; }
        public int Twelve { get; private set; }
        public int Fourteen { get; private set; }
        public int Sixteen { get; private set; }
        public int Eighteen { get; private set; }
        public int Twenty { get; private set; }
        public int TwentyTwo { get; private set; }
        public int TwentyFour { get; private set; }
        public int TwentyEight { get; private set; }
        public int ThirtyTwo { get; private set; }
        public int FourtyTwo{ get; private set; }
        public int FiftyFive { get; private set; }

        /// <summary>
        /// The constructor and the setters are private, so the values are set only here and stay
        /// fixed afterward.
        /// </summary>
        FontSize()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                Ten = 10;
                Twelve = 12;
                Fourteen = 14;
                Sixteen = 16;
                Eighteen = 18;
                Twenty = 20;
                TwentyTwo = 22;
                TwentyFour = 24;
                TwentyEight = 28;
                ThirtyTwo = 32;
                FourtyTwo = 42;
                FiftyFive = 55;
            }
            else
            {
                Ten = 12;
                Twelve = 14;
                Fourteen = 16;
                Sixteen = 18;
                Eighteen = 20;
                Twenty = 22;
                TwentyTwo = 24;
                TwentyFour = 26;
                TwentyEight = 30;
                ThirtyTwo = 34;
                FourtyTwo = 44;
                FiftyFive = 57;
            }
        }

        public static FontSize Instance
        {
            get
            {
                // The first read of Instance builds the object and later reads return the same
                // one, so the platform check runs once.
                if (_instance == null) { _instance = new FontSize(); }
                return _instance;
            }
        }
    }
}
