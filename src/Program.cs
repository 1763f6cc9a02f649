using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace Bubbles
{
    /// <summary>
    /// Starts the game as the phone's launcher did, or LevelCaptureGame on one level.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// With no argument runs the game; with a level's asset name (e.g. Levels/Level1) shows
        /// that level in LevelCaptureGame.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                using (var game = new LevelCaptureGame())
                {
                    JoinHost(game);
                    // Setting LevelFile loads the level at once, so it waits for the device.
                    var graphics = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
                    graphics.DeviceCreated += (o, e) => game.LevelFile = args[0];
                    game.Run();
                }
                return;
            }

            using (var game = new BubblesGame())
            {
                Start(game);
                game.Run();
            }
        }

        /// <summary>
        /// Starts the game as the phone's launcher did: the purchase bridge gets the host's
        /// activity, and the game joins this host.
        /// </summary>
        public static void Start(BubblesGame game)
        {
            DalraNix.GoogleIAPMgr.initIAPMgr(new Android.App.Activity());
            JoinHost(game);
        }

        /// <summary>
        /// The mouse stands in for the touch screen, through the touch screen's stand-in. Xvfb's software OpenGL has no multisampled
        /// visual, so the device is made without multisampling.
        /// </summary>
        private static void JoinHost(Game game)
        {
            TouchPanel.EnableMouseGestures = true;
            TouchPanel.EnableMouseTouchPoint = true;
            game.Components.Add(new Android.Views.TouchScreen(game));
            ((GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager))).PreferMultiSampling = false;
        }
    }
}
