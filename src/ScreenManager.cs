using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Bubbles
{
  public class ScreenManager : DrawableGameComponent
  {
    private List<Screen> screens = new List<Screen>();
    private List<Screen> screensToUpdate = new List<Screen>();
    private ContentManager content;
    private bool isInitialized;
    private bool traceEnabled;
    public SpriteFont Font;

    public ScreenManager(Game game)
      : base(game)
    {
      this.content = base.Game.Content;
    }
    public SpriteBatch SpriteBatch
    {
      get { return null; }
    }
    public ContentManager Content
    {
      get { return this.content; }
    }
    public bool TraceEnabled
    {
      get { return this.traceEnabled; }
      set { this.traceEnabled = value; }
    }
    public override void Initialize()
    {
      base.Initialize();
      this.isInitialized = true;
    }
    protected override void LoadContent()
    {
      this.Font = content.Load<SpriteFont>("Fonts/YellowBig");
      
      // Tell each of the screens to load their content.
      foreach (Screen screen in this.screens)
      {
        screen.LoadContent();
      }
    }
    protected override void UnloadContent()
    {
      // Tell each of the screens to unload their content.
      foreach (Screen screen in this.screens)
      {
        screen.UnloadContent();
      }
    }
    /// <summary>
    /// Screens are visited from the top of the stack down, so focus and cover flags pass from upper
    /// screens to lower ones.
    /// </summary>
    public override void Update(GameTime gameTime)
    {
      // Make a copy of the master screen list, to avoid confusion if
      // the process of updating one screen adds or removes others.
      this.screensToUpdate.Clear();

      foreach (Screen screen in this.screens)
        this.screensToUpdate.Add(screen);

      // Loop as long as there are screens waiting to be updated.
      bool otherScreenHasFocus = !Game.IsActive;
      bool coveredByOtherScreen = false;

      while (this.screensToUpdate.Count > 0)
      {
        // Pop the topmost screen off the waiting list.
        Screen screen = this.screensToUpdate[this.screensToUpdate.Count - 1];

        this.screensToUpdate.RemoveAt(this.screensToUpdate.Count - 1);

        // Update the screen.
        screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        // Only active screens change the flags; a hidden screen neither takes focus nor covers
        // those below.
        if (screen.ScreenState == ScreenState.Active)
        {
          // The first active screen we came across takes the focus.
          if (!otherScreenHasFocus)
          {
            otherScreenHasFocus = true;
          }

          // If this is an active non-popup, inform any subsequent
          // screens that they are covered by it.
          if (!screen.IsPopup)
            coveredByOtherScreen = true;
        }
      }

      if (this.traceEnabled)
        this.TraceScreens();
    }
    private void TraceScreens()
    {
      List<string> screenNames = new List<string>();

      foreach (Screen screen in this.screens)
        screenNames.Add(screen.GetType().Name);
    }

    /// <summary>
    /// Only the topmost screen is drawn, so screens beneath a popup are not rendered.
    /// </summary>
    public override void Draw(GameTime gameTime)
    {
      if (this.screens.Count > 0)
        this.screens[this.screens.Count - 1].Draw(gameTime);
    }
    public void AddScreen(Screen screen)
    {
      screen.ScreenManager = this;
      screen.IsExiting = false;
        
      // Before Initialize the screen's content is loaded later by LoadContent with all the others;
      // afterwards it loads right away.
      if (this.isInitialized)
        screen.LoadContent();

      this.screens.Add(screen);
    }
    public void RemoveScreen(Screen screen)
    {
      if (this.isInitialized)
        screen.UnloadContent();

      this.screens.Remove(screen);
      // The screen is also dropped from the pending list, so a screen removed mid-update is not
      // updated afterwards in the same frame.
      this.screensToUpdate.Remove(screen);
    }
    public Screen[] GetScreens()
    {
      return this.screens.ToArray();
    }
  }
}
