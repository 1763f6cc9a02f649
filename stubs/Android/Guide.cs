// Stands in for the XNA GamerServices Guide (trial mode and the Xbox-style marketplace). There is
// no store here: the game is always in trial mode unless a test says otherwise, and asking for the
// marketplace only prints and counts the request.

using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>
        /// True (trial). Only tests set it.
        /// </summary>
        public static bool IsTrialMode { get; set; } = true;

        /// <summary>
        /// No guide UI is ever shown.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// How many times ShowMarketplace has been called.
        /// </summary>
        public static int MarketplaceRequests { get; private set; }

        public static void ShowMarketplace(PlayerIndex player)
        {
            MarketplaceRequests++;
            Console.WriteLine("Guide: marketplace asked for by " + player + " (no store here)");
        }
    }
}
