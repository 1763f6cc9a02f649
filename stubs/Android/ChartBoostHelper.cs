// Stands in for the Chartboost ad network helper of the Android build. There is no ad network
// here: showAd prints and counts the request and shows nothing.

using System;

namespace BubblesGameAndroid
{
    public static class ChartBoostHelper
    {
        /// <summary>
        /// How many times showAd has been called.
        /// </summary>
        public static int AdRequests { get; private set; }

        public static void showAd()
        {
            AdRequests++;
            Console.WriteLine("ChartBoost: ad asked for (no ad network here)");
        }
    }
}
