// Stands in for the Chartboost ad network helper of the Android build. There is no ad network
// here: showAd prints the request and shows nothing.

using System;

namespace BubblesGameAndroid
{
    public static class ChartBoostHelper
    {
        public static void showAd()
        {
            Console.WriteLine("ChartBoost: ad asked for (no ad network here)");
        }
    }
}
