/*
 * Event arguments that carry a read-only PlayerIndex fixed at construction.
 */
namespace Bubbles
{
  using System;
  using Microsoft.Xna.Framework;

  class PlayerIndexEventArgs : EventArgs
  {
    PlayerIndex playerIndex;

    public PlayerIndexEventArgs(PlayerIndex playerIndex)
    {
      this.playerIndex = playerIndex;
    }
    public PlayerIndex PlayerIndex
    {
      get { return this.playerIndex; }
    }
  }
}
