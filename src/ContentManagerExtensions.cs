/*
 * Two small extension helpers: a typed shortcut that loads a Texture2D through a ContentManager,
 * and a float overload on Random that scales NextDouble into a range.
 */
namespace Bubbles
{
    #region Using Statements
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    #endregion

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public static class ContentManagerExtensions
    {
        public static Texture2D LoadTexture(this ContentManager content, string assetName)
        {
            return content.Load<Texture2D>(assetName);
        }

        public static float Next(this Random random, float min, float max)
        {
            // NextDouble lies in [0, 1), so the result lies in [min, max); for example min 2, max
            // 5 and a draw of 0.5 give 0.5 * 3 + 2 = 3.5.
            return (float) random.NextDouble() * (max - min) + min;
        }
    }
}
