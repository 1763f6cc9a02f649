/*
 * Base class for screens driven by ScreenManager, which each frame calls Update from the topmost
 * screen down with focus and cover flags. Update turns these flags into ScreenState, or removes
 * the screen once IsExiting is set. The virtual hooks are empty, so subclasses override only what
 * they need.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Bubbles
{
  public abstract class Screen
  {
    private ScreenState screenState;
    private bool isExiting;
    private bool otherScreenHasFocus;
    private ScreenManager screenManager;
    private GestureType enabledGestures;

    public ScreenState ScreenState
    {
      get { return this.screenState; }
      protected set { this.screenState = value; }
    }
    public bool IsPopup { get; private set; }
    public bool IsExiting
    {
      get { return this.isExiting; }
      protected internal set { this.isExiting = value; }
    }
    /// <summary>
    /// True only when neither a screen above nor an inactive game window holds focus, and the last
    /// Update made this screen Active.
    /// </summary>
    public bool IsActive
    {
      get
      {
        return !this.otherScreenHasFocus &&
             (this.screenState == ScreenState.Active);
      }
    }
    public ScreenManager ScreenManager
    {
      get { return this.screenManager; }
      internal set { this.screenManager = value; }
    }
    public GestureType EnabledGestures
    {
      get { return this.enabledGestures; }
      protected set
      {
        this.enabledGestures = value;
      }
    }

    protected Screen()
    {
    }
    public virtual void LoadContent() { }
    public virtual void UnloadContent() { }
    public virtual void Show() { }
    public virtual void Hide() { }
    public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
      this.otherScreenHasFocus = otherScreenHasFocus;

      // Removal relies on ScreenManager, which AddScreen sets; it also drops the screen from the
      // manager's pending update list for the current frame.
      if (this.isExiting)
      {
        // If the screen is going away to die, it is removed.
        this.ScreenManager.RemoveScreen(this);
      }
      else if (coveredByOtherScreen)
      {
        // If the screen is covered by another, it is hidden.
        this.screenState = ScreenState.Hidden;
      }
      else
      {
        // Otherwise the screen becomes active.
        this.screenState = ScreenState.Active;
      }
    }
    public virtual void Draw(GameTime gameTime) { }
  }
}
