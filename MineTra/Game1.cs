using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Serialization;

namespace MineTra
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        #region Base Data

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        GamePadState Control;
        GamePadState Old_Control;

        error Error = new error();
        sdg SDG = new sdg();

        #region Fonts

        SpriteFont Font;
        SpriteFont Font2;

        #endregion

        #region Highscore Data

        string File_Name = "Game_Save";

        int Score1;
        int Score2;

        highscore Highscore = new highscore(false);

        #endregion

        #region Gamer Services States

        bool DataLoaded;

        public class SaveGameData
        {
            public score[] Scores = new score[10];
        }

        SaveGameData savegamedata = new SaveGameData();

        StorageDevice Storage_Device;
        StorageContainer Storage_Container;

        IAsyncResult Selector_Result;
        IAsyncResult Container_Result;

        bool StorageDeviceSelected;

        int SaveGameRequested;

        #endregion

        #region Audio

        AudioCategory Volume;

        AudioEngine MyAudioEngine;
        WaveBank MyWaveBank;
        SoundBank MySoundBank;

        Cue Music;

        #endregion

        #region Images

        #region Menus

        Texture2D image_title;
        Texture2D image_box;

        #region SDG Images

        Texture2D[] image_covers = new Texture2D[53];

        Texture2D image_sdg_bar;
        Texture2D image_sdg_back;
        Texture2D image_sdg_arrow;
        Texture2D image_sdg_controls;
        Texture2D image_sdg_logo;
        Texture2D image_sdg_coin;

        #endregion

        Texture2D image_control_a;
        Texture2D image_control_b;
        Texture2D image_control_x;
        Texture2D image_control_y;
        Texture2D image_control_back;

        Texture2D image_menu_pointer;

        Texture2D image_upsell;

        #endregion

        #region In Game

        Texture2D image_background;
        Texture2D image_lights;
        Texture2D image_arrow;
        Texture2D image_day_night;
        Texture2D image_trial;
        #endregion

        #endregion

        #region Game Lists

        public List<cloud> Cloud;
        public List<int> Cloud_Pool;

        public List<flake> Flake;

        #endregion

        #region Counter and Toggle Data

        #region States

        state State = state.Load;
        state TargetState;

        #endregion

        #region Xbox LIVE Marketplace

        bool Back_Pressed;
        bool I_Bought_The_Game;

        #endregion

        #region Pause

        bool Pause;
        bool Guide_Paused;

        #endregion

        #region Player Index

        int Primary_Pad;
        int Secondary_Pad;

        #endregion

        #region Fade

        int Fade;
        int Fade_Target;

        #endregion

        #region Winter Theme

        bool Winter;

        bool Day;

        #endregion

        #region Prineza's Corner

        Cue VO;

        int Prineza_Cue;

        #endregion

        #region Timers

        int Splash_Counter;

        int Menu_Selection;

        int Pause_Counter;

        #endregion

        #region Graphics Values

        float Pulse;
        float Coin;

        int Num;

        int Theme;
        List<flip> Flip;

        bool Uses_Data = false;

        bool Press_Start = true;

        bool Menu_Short = false;

        int Load_Wait = 3;

        float Speed_Min = 1f;
        float Speed_Max = 2f;
        int Wait_To_Speak;

        int Fade_Speed = 15;

        float Day_Night_Counter;
        float Fade_Counter;
        float Fade_Counter_Max = 600;
        float Trial_Counter;
        float Trial_Counter_Max = 300;

        #endregion

        #endregion

        #region Misc Values

        /// <summary>
        /// Titles is indexed by cover index in SDG_Draw, so it must hold exactly as many entries as
        /// image_covers (53).
        /// </summary>
        string[] Titles = {		"A Killer's Dream"
			                        , "Crisis Nuclear Holocaust"
			                        , "Mirror"
			                        , "Advanced Rock Paper Scissors"
			                        , "Arrow Run"
			                        , "Bed Time Nursery Rhymes"
			                        , "Blow"
			                        , "Prineza's Corner"
			                        , "Drop Zone"
			                        , "Head Shot"
			                        , "Head Shot 2"
			                        , "Head Shot Z"
			                        , "Head Shot God"
			                        , "Reef Rave"
			                        , "The Drinking Game"
			                        , "The Headsman"
			                        , "Wacky Water Fun"
			                        , "War: The Card Game Advanced"
			                        , "Who Did I Date Last Night?"
			                        , "Don't Be Nervous Talking To Girls"
			                        , "Hotel Danger"
			                        , "Boom Chick Chick"
			                        , "Mind Warp"
			                        , "Murder On Snake Road"
			                        , "Asylum"
			                        , "Hockey Fights"
			                        , "Toad Man's Bizarre Quest"
			                        , "Catch Me If You Can"
			                        , "Johnny's Minefield"
			                        , "Johnny's Skydiving Lessons"
			                        , "Ranger"
			                        , "Try Not To Fart"
			                        , "RAID"
			                        , "So Many Girls So Little Time"
			                        , "Game 35"
			                        , "Outbreak On Uranus"
			                        , "Shooting Models"
			                        , "Fortune Cookies In Bed"
			                        , "Office Affairs"
			                        , "LOAD"
			                        , "Lazy Gamer"
			                        , "Why Did I Buy This?"
			                        , "Help Fight Breast Cancer"
			                        , "Shoot or Date"
			                        , "Virtual Money Plant"
			                        , "Hide and Scare"
			                        , "Fatal Seduction"
			                        , "The Jump Hero"
			                        , "No Luca No"
			                        , "The Secret To The Perfect Pickup Line"
			                        , "Sins of the Flesh"
			                        , "Bloody Mary"
			                        , "Prineza's Christmas Magic" };

        string[] Menu_Items = {  "Prineza's Corner Episode #3"
			                        , "Winter Themes"
			                        , "Music"
			                        , "Bright Pixel Studio"
			                        , "Unlock Full Game"};

        Color Text_Color = Color.Black;

        Texture2D[] image_flake = new Texture2D[5];

        Texture2D[] image_cloud = new Texture2D[96];
        Texture2D[] image_theme = new Texture2D[17];

        Texture2D image_menu_title;

        bool Music_Is_On = true;
        #endregion

        #endregion

        #region Methods

        public Game1()
        {
            #region Graphic Settings

            graphics = new GraphicsDeviceManager(this);

            // Every hard-coded layout coordinate in this class assumes this 1280x720 back buffer.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            #endregion

            #region File Settings

            Content.RootDirectory = "Content";

            #endregion

            #region Gamer Services Component

            // The Guide and Gamer calls used throughout need this component registered.
            Components.Add(new GamerServicesComponent(this));

            #endregion
        }

        protected override void Initialize()
        {
            #region Audio Initialization

            MyAudioEngine = new AudioEngine(@"Content\audio.xgs");
            MyWaveBank = new WaveBank(MyAudioEngine, @"Content\Wave Bank.xwb");
            MySoundBank = new SoundBank(MyAudioEngine, @"Content\Sound Bank.xsb");

            // Music muting goes through this category's volume (0 or 1), so cues keep running
            // while silent.
            Volume = MyAudioEngine.GetCategory("Music");

            // Both cues are assigned here so later Stop, IsPlaying and Pause calls never see null.
            Music = MySoundBank.GetCue("xmas");
            VO = MySoundBank.GetCue("1");

            #endregion

            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            #region Required Content

            Font = Content.Load<SpriteFont>("Font");
            Font2 = Content.Load<SpriteFont>("Font2");

            image_upsell = Content.Load<Texture2D>("upsell");
            #endregion

        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            #region Input Handling

            if (Error.Show) Error_Show();

            if (!Error.Show && !Guide.IsVisible)
            {
                // SaveGameRequested counts frames down. The blocking save runs only when it
                // reaches 1, so a request of 30 shows the SAVING banner for many frames before the
                // write. All navigation, and FadeScreen, pause until the count is back to 0.
                if (SaveGameRequested > 0)
                {
                    if (SaveGameRequested == 1) SaveData();

                    SaveGameRequested--;
                }
                else
                {
                    if (Fade == 0 && Fade_Target == 0)
                    {
                        if (State == state.Load) Load();
                        else if (State == state.Splash) Splash_Nav();
                        else if (State == state.Title) Title_Nav();
                        else if (State == state.SDG) SDG_Nav();
                        else if (State == state.Highscores) Highscores_Nav();
                        else Play_Nav();

                        Check_Profile();
                        Check_Trial_Mode();
                    }
                }
            }

            #endregion

            #region Spin Silver Dollar Logo

            if (State == state.Splash || State == state.SDG)
            {
                Coin++;
                if (Coin == 360) Coin = 0;
            }

            #endregion

            #region Pause/Unpause when Guide is active

            // Opening the Guide pauses play. Guide_Paused marks this as a Guide pause, so closing
            // the Guide undoes only this pause and never a pause the player chose.
            if (Guide.IsVisible && State == state.Play && !Pause)
            {
                Guide_Paused = true;
                Pause_Game();
            }

            if (!Guide.IsVisible && State == state.Play && Pause && Guide_Paused)
                UnPause_Game();

            #endregion

            #region Close Gamepad Input Checks

            // Control is refreshed only inside the nav methods, so this copy is what makes the
            // next frame's "pressed now, released before" checks see an edge. On frames where
            // navigation is skipped, it copies the previous frame's state.
            Old_Control = Control;

            #endregion

            #region AudioEngine Update

            MyAudioEngine.Update();

            #endregion

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            spriteBatch.Begin();

            #region Write Game Stuff

            if (State == state.Load)
            {
                // Only the upsell image and fonts exist at this point, since LoadContent loads
                // nothing else.
                spriteBatch.Draw(image_upsell, Vector2.Zero, Color.White);
                spriteBatch.DrawString(Font, "LOADING", new Vector2(640, 485), Color.White, 0, new Vector2(Font.MeasureString("LOADING").X / 2, Font.MeasureString("0").Y / 2), .75f, SpriteEffects.None, 0);
            }
            else if (State == state.Title) Title_Draw();
            else if (State == state.Splash) Splash_Draw();
            else if (State == state.SDG) SDG_Draw();
            else if (State == state.Highscores) Highscores_Draw();
            else Play_Draw();

            // Uses_Data is false as initialised, so the storage flow and these banners stay off
            // unless it is changed.
            if (Uses_Data)
            {
                if (SaveGameRequested > 0)
                {
                    spriteBatch.Draw(image_sdg_bar, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_sdg_bar.Width / 2, image_sdg_bar.Height / 2), 1, SpriteEffects.None, 0);
                    spriteBatch.DrawString(Font, "SAVING", new Vector2(640, 360), Color.White, 0, new Vector2(Font.MeasureString("SAVING").X / 2, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
                }

                // Shown after Start is pressed while the save is still loading, unless loading has
                // been turned off by a removed memory unit.
                if (!Press_Start && !DataLoaded && !Error.No_Load)
                {
                    spriteBatch.Draw(image_sdg_bar, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_sdg_bar.Width / 2, image_sdg_bar.Height / 2), 1, SpriteEffects.None, 0);
                    spriteBatch.DrawString(Font, "LOADING", new Vector2(640, 360), Color.White, 0, new Vector2(Font.MeasureString("LOADING").X / 2, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
                }
            }

            #region Fade to State

            FadeScreen();

            // Fade is cast to float so the ratio is not integer-divided. With Fade 5 of 15, the
            // overlay is one-third black.
            if (Fade > 0) spriteBatch.Draw(image_box, new Rectangle(0, 0, 1280, 720), Color.Black * MathHelper.Lerp(0, 1, (float)Fade / Fade_Speed));

            #endregion

            #endregion

            spriteBatch.End();

            base.Draw(gameTime);
        }

        #region Loading and Initialization

        void Load()
        {
            // Waiting a few frames lets the LOADING screen be drawn before the long synchronous
            // content loads below.
            if (Load_Wait > 0) Load_Wait--;
            else
            {
                #region Required and Intro

                #region Graphics

                image_trial = Content.Load<Texture2D>("trial");
                image_day_night = Content.Load<Texture2D>("day_night");
                image_arrow = Content.Load<Texture2D>("arrow");
                image_lights = Content.Load<Texture2D>("lights");

                image_background = Content.Load<Texture2D>("background");
                image_title = Content.Load<Texture2D>("title");
                image_box = Content.Load<Texture2D>("box");

                #region Controller Buttons

                image_control_a = Content.Load<Texture2D>("control_a");
                image_control_b = Content.Load<Texture2D>("control_b");
                image_control_x = Content.Load<Texture2D>("control_x");
                image_control_y = Content.Load<Texture2D>("control_y");
                image_control_back = Content.Load<Texture2D>("back");

                #endregion

                #region Menu Elements

                image_menu_pointer = Content.Load<Texture2D>("menu_pointer");
                #endregion

                #region SDG Images

                image_sdg_bar = Content.Load<Texture2D>("SDG/sdg_bar");
                image_sdg_back = Content.Load<Texture2D>("SDG/sdg_back");
                image_sdg_arrow = Content.Load<Texture2D>("SDG/sdg_arrow");
                image_sdg_controls = Content.Load<Texture2D>("SDG/sdg_controls");
                image_sdg_coin = Content.Load<Texture2D>("SDG/sdg_coin");
                image_sdg_logo = Content.Load<Texture2D>("SDG/sdg_logo");

                for (int i = 0; i < image_covers.Length; i++)
                    image_covers[i] = Content.Load<Texture2D>("SDG/cover (" + i.ToString() + ")");

                #endregion

                for (int i = 0; i < image_cloud.Length; i++)
                    image_cloud[i] = Content.Load<Texture2D>("clouds/cloud (" + (i + 1).ToString() + ")");

                for (int i = 0; i < image_flake.Length; i++)
                    image_flake[i] = Content.Load<Texture2D>("flake" + i.ToString());

                for (int i = 0; i < image_theme.Length; i++)
                    image_theme[i] = Content.Load<Texture2D>(@"screen/" + (i + 1));

                #endregion
                #endregion

                Init_Game();

                FadeTo(state.Splash);
            }
        }

        void Init_Game()
        {
            if (Guide.IsTrialMode) I_Bought_The_Game = false;

            // Highscore.Score and savegamedata.Scores are walked with the same index, so
            // Highscore.Score must not hold more than 10 entries.
            for (int i = 0; i < Highscore.Score.Length; i++)
            {
                Highscore.Score[i] = new score();

                savegamedata.Scores[i] = new score();
            }

            Guide.NotificationPosition = NotificationPosition.BottomCenter;
        }

        void Init_Title()
        {
            #region Audio

            Music.Stop(AudioStopOptions.Immediate);
            Music = MySoundBank.GetCue("title");
            Music.Play();

            VO.Stop(AudioStopOptions.Immediate);
            // A fresh VO cue is taken because a stopped cue is not played again. This also keeps
            // VO non-null for Pause_Game.
            VO = MySoundBank.GetCue("1");

            #endregion

            #region Load Data

            // Storage is reset only when returning to PRESS START, so a loaded device survives
            // trips between menus.
            if (Press_Start)
            {
                StorageDeviceSelected = false;
                Storage_Device = null;
                Storage_Container = null;
                Container_Result = null;
            }

            #endregion

            Menu_Selection = 0;

            State = state.Title;

            Pause = false;
            Guide_Paused = false;
        }

        void Init_Level()
        {
            #region Reset Values

            Fade_Counter = Fade_Counter_Max;

            Day = true;
            Day_Night_Counter = 0;

            Flip = new List<flip>();

            #endregion

            #region Prineza's Corner

            Prineza_Cue = MyMath.GetRandomInteger(1, 17);
            Wait_To_Speak = 0;

            #endregion

            #region Initial Clouds

            Cloud = new List<cloud>();
            Cloud_Pool = new List<int>();

            List<int> tmp_list = new List<int>();

            // Shuffles the cloud image indices: each pass removes one remaining index at random,
            // so every image appears once in Cloud_Pool.
            for (int i = 0; i < image_cloud.Length; i++) tmp_list.Add(i);
            for (int i = 0; i < image_cloud.Length; i++)
            {
                int j = MyMath.GetRandomInteger(0, tmp_list.Count - 1);
                Cloud_Pool.Add(tmp_list[j]);
                tmp_list.RemoveAt(j);
            }

            Num = 0;

            for (int i = 0; i < 25; i++)
            {
                // MathHelper.Lerp does not clamp. i / 9 spreads the first ten clouds across
                // 0..1280, and the rest start off the right edge (i = 18 gives 2560, i = 24 about
                // 3413), drifting in later.
                Cloud.Add(new cloud(Cloud_Pool[Num], MathHelper.Lerp(0, 1280, i / 9f), Speed_Min, Speed_Max));
                Num++;
            }

            // Sorted by speed so Cloud_Draw paints slower, fainter clouds first.
            Cloud.Sort(delegate(cloud c1, cloud c2) { return c1.Speed.CompareTo(c2.Speed); });

            #endregion

            Flake = new List<flake>();

            Pause = false;
            Guide_Paused = false;
        }
        #endregion

        #region Splash Screen

        void Splash_Nav()
        {
            Splash_Counter++;

            if (Splash_Counter == 1) MySoundBank.PlayCue("silverdollar");

            // The == check fires the fade once. Splash_Counter is never reset, so the splash plays
            // only at startup.
            if (Splash_Counter == 120) FadeTo(state.Title);
        }

        void Splash_Draw()
        {
            spriteBatch.Draw(image_sdg_coin, new Vector2(640, 360), null, Color.White, MathHelper.ToRadians(Coin), new Vector2(image_sdg_coin.Width / 2, image_sdg_coin.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.Draw(image_sdg_logo, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_sdg_logo.Width / 2, image_sdg_logo.Height / 2), 1, SpriteEffects.None, 0);
        }

        #endregion

        #region Title Screen

        void Title_Nav()
        {
            if (Press_Start)
            {
                // Back_Pressed is latched when Back leaves the menu for PRESS START. It clears
                // only once Back is released on all four pads, so the same held Back cannot reach
                // the Exit branch below.
                if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Released && GamePad.GetState(PlayerIndex.Two).Buttons.Back == ButtonState.Released && GamePad.GetState(PlayerIndex.Three).Buttons.Back == ButtonState.Released && GamePad.GetState(PlayerIndex.Four).Buttons.Back == ButtonState.Released) Back_Pressed = false;

                if (!Back_Pressed)
                {
                    // Casting 0..3 to PlayerIndex gives pads One..Four. The first pad found
                    // pressing Start becomes Primary_Pad, and every later read uses that pad only.
                    for (int i = 0; i < 4; i++)
                    {
                        Control = GamePad.GetState((PlayerIndex)i);

                        if (Control.Buttons.Start == ButtonState.Pressed)
                        {
                            if (Uses_Data)
                            {
                                Create_Set();

                                DataLoaded = false;
                                StorageDeviceSelected = false;
                            }
                            else DataLoaded = true;

                            Menu_Selection = 0;

                            Press_Start = false;
                            Primary_Pad = i;

                            #region Audio

                            MySoundBank.PlayCue("click");

                            #endregion

                            break;
                        }
                        else if (Control.Buttons.Back == ButtonState.Pressed && !Back_Pressed)
                        {
                            Exit();
                        }
                    }
                }
            }
            else if (!Uses_Data || (DataLoaded && Storage_Device != null && Storage_Device.IsConnected && SaveGameRequested == 0))
            {
                Control = GamePad.GetState((PlayerIndex)Primary_Pad);

                if (Menu_Short)
                {
                    if (Control.Buttons.A == ButtonState.Pressed)
                    {
                        if (Old_Control.Buttons.A == ButtonState.Released)
                        {
                            FadeTo(state.Play);

                            #region Audio

                            MySoundBank.PlayCue("click");

                            #endregion
                        }
                    }
                    else if (Control.Buttons.B == ButtonState.Pressed)
                    {
                        if (Old_Control.Buttons.B == ButtonState.Released)
                        {
                            if (Music_Is_On)
                            {
                                Music_Is_On = false;
                                Volume.SetVolume(0);
                            }
                            else
                            {
                                Music_Is_On = true;
                                Volume.SetVolume(1);
                            }

                            #region Audio

                            MySoundBank.PlayCue("click");

                            #endregion
                        }
                    }
                    else if (Control.Buttons.Y == ButtonState.Pressed)
                    {
                        if (Old_Control.Buttons.Y == ButtonState.Released)
                        {
                            FadeTo(state.SDG);

                            #region Audio

                            MySoundBank.PlayCue("click");

                            #endregion
                        }
                    }
                    else if (Control.Buttons.X == ButtonState.Pressed)
                    {
                        if (Old_Control.Buttons.X == ButtonState.Released)
                        {
                            if (Guide.IsTrialMode)
                            {
                                if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null
                                    && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].IsSignedInToLive == true
                                    && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Privileges.AllowPurchaseContent == true)
                                {
                                    #region Audio

                                    MySoundBank.PlayCue("click");

                                    #endregion

                                    Guide.ShowMarketplace((PlayerIndex)Primary_Pad);
                                }
                                else
                                {
                                    Error_Call((PlayerIndex)Primary_Pad,
                                               "MESSAGE FOR PLAYER " + (Primary_Pad + 1),
                                               "A signed in gamer profile is required to unlock the full game.  A LIVE profile is also required.  There are no profiles currently signed in, or the profile is not signed in to LIVE.",
                                               new List<string>() { "Ok" },
                                               MessageBoxIcon.Alert);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (Control.DPad.Down == ButtonState.Pressed || Control.ThumbSticks.Left.Y < 0)
                    {
                        if (Old_Control.DPad.Down == ButtonState.Released && Old_Control.ThumbSticks.Left.Y == 0)
                        {
                            Menu_Selection++;

                            // && binds tighter than ||. Outside trial the last menu item is
                            // hidden, so the wrap happens at Length - 1 (4) instead of Length (5).
                            // Example: in the full game, Down from item 3 goes to 4, which wraps
                            // to 0.
                            if (Guide.IsTrialMode && Menu_Selection == Menu_Items.Length || !Guide.IsTrialMode && Menu_Selection == Menu_Items.Length - 1)
                                Menu_Selection = 0;

                            #region Audio

                            MySoundBank.PlayCue("nav");

                            #endregion

                        }
                    }
                    else if (Control.DPad.Up == ButtonState.Pressed || Control.ThumbSticks.Left.Y > 0)
                    {
                        if (Old_Control.DPad.Up == ButtonState.Released && Old_Control.ThumbSticks.Left.Y == 0)
                        {
                            Menu_Selection--;

                            // Wraps to the last visible row: index 4 in trial mode, 3 otherwise,
                            // matching the stop value in Draw_Main_Menu_Long.
                            if (Menu_Selection == -1)
                            {
                                if (Guide.IsTrialMode) Menu_Selection = Menu_Items.Length - 1;
                                else Menu_Selection = Menu_Items.Length - 2;
                            }

                            #region Audio

                            MySoundBank.PlayCue("nav");

                            #endregion

                        }
                    }
                    else if (Control.Buttons.A == ButtonState.Pressed)
                    {
                        if (Old_Control.Buttons.A == ButtonState.Released)
                        {
                            if (Menu_Selection == 0)
                            {
                                Music.Stop(AudioStopOptions.Immediate);
                                Music = MySoundBank.GetCue("prineza");
                                Music.Play();

                                Winter = false;

                                FadeTo(state.Play);
                            }
                            else if (Menu_Selection == 1)
                            {
                                Music.Stop(AudioStopOptions.Immediate);
                                Music = MySoundBank.GetCue("xmas");
                                Music.Play();

                                Winter = true;
                                Theme = 0;

                                FadeTo(state.Play);
                            }
                            else if (Menu_Selection == 2)
                            {
                                if (Music_Is_On)
                                {
                                    Music_Is_On = false;
                                    Volume.SetVolume(0);
                                }
                                else
                                {
                                    Music_Is_On = true;
                                    Volume.SetVolume(1);
                                }
                            }
                            else if (Menu_Selection == 3)
                            {

                                FadeTo(state.SDG);
                            }
                            else if (Menu_Selection == 4)
                            {
                                if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null
                                    && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].IsSignedInToLive == true
                                    && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Privileges.AllowPurchaseContent == true)
                                {
                                    Menu_Selection = 0;

                                    #region Audio

                                    MySoundBank.PlayCue("click");

                                    #endregion

                                    Guide.ShowMarketplace((PlayerIndex)Primary_Pad);
                                }
                                else
                                {
                                    Error_Call((PlayerIndex)Primary_Pad,
                                               "MESSAGE FOR PLAYER " + (Primary_Pad + 1),
                                               "A signed in gamer profile is required to unlock the full game.  A LIVE profile is also required.  There are no profiles currently signed in, or the profile is not signed in to LIVE.",
                                               new List<string>() { "Ok" },
                                               MessageBoxIcon.Alert);
                                }
                            }

                            #region Audio

                            MySoundBank.PlayCue("click");

                            #endregion

                        }
                    }
                }

                // Back returns to PRESS START and forgets the storage device, so the next profile
                // chooses its own.
                if (Control.Buttons.Back == ButtonState.Pressed)
                {
                    if (Old_Control.Buttons.Back == ButtonState.Released)
                    {
                        Press_Start = true;

                        StorageDeviceSelected = false;
                        Storage_Device = null;
                        Storage_Container = null;
                        Container_Result = null;

                        #region Audio

                        MySoundBank.PlayCue("click");

                        #endregion

                        Back_Pressed = true;
                    }
                }
            }

            // Pulse feeds only Math.Sin as radians. At .1 per frame, one full bob takes about 63
            // frames.
            Pulse += .1f;
            if (Pulse >= 360) Pulse -= 360;
        }

        void Title_Draw()
        {
            spriteBatch.Draw(image_title, Vector2.Zero, Color.White);

            if (Press_Start)
            {
                // The PRESS START label breathes between scale .70 and .80.
                spriteBatch.DrawString(Font, "PRESS START", new Vector2(398, 231), Text_Color, 0, new Vector2(Font.MeasureString("PRESS START").X / 2, Font.MeasureString("0").Y / 2), .75f + (float)Math.Sin(Pulse) / 20, SpriteEffects.None, 0);
            }
            else if (DataLoaded && SaveGameRequested == 0)
            {
                if (Menu_Short) Draw_Main_Menu_Short();
                else Draw_Main_Menu_Long();
            }

            spriteBatch.Draw(image_control_back, new Vector2(128, 648 - image_control_back.Height / 2), null, Color.White, 0, new Vector2(0, image_control_back.Height / 2), 1, SpriteEffects.None, 0);
            if (Press_Start) spriteBatch.DrawString(Font, "EXIT", new Vector2(128 + image_control_back.Width + 5, 648 - image_control_back.Height / 2 + 2), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), .75f, SpriteEffects.None, 0);
            else spriteBatch.DrawString(Font, "NEW PROFILE", new Vector2(128 + image_control_back.Width + 5, 648 - image_control_back.Height / 2 + 2), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), .75f, SpriteEffects.None, 0);
        }


        #endregion

        #region SDG Compilation

        void SDG_Init()
        {
            // Starts on the middle cover: 53 / 2 = 26.
            SDG.Image = image_covers.Length / 2;

            // Integer division: 1152 / 53 = 21 px per thumbnail, so the 53 thumbnails span 1113 px
            // from x 64.
            SDG.Width = 1152 / image_covers.Length;

            // 21 / 1280 ≈ 0.0164. This makes a thumbnail 21 px wide only when its cover texture is
            // 1280 px wide.
            SDG.Scale = SDG.Width / 1280f;
        }

        void SDG_Nav()
        {
            Control = GamePad.GetState((PlayerIndex)Primary_Pad);

            #region Timers / Cover Centering

            // Move_Duration drops by |Move_Speed| each frame while Move_Amount slides by
            // Move_Speed. Image steps only when Move_Duration lands exactly on 0. Duration_Max
            // must therefore be a whole multiple of both Speed_Dpad and Speed_LS.
            if (SDG.Move_Duration > 0)
            {
                SDG.Move_Duration -= System.Math.Abs(SDG.Move_Speed);
                SDG.Move_Amount += SDG.Move_Speed;

                if (SDG.Move_Duration == 0)
                {
                    // A negative speed slides the row left and brings the next cover (Image + 1)
                    // to the centre. A positive speed brings the previous cover in. The index
                    // wraps over all 53 covers.
                    if (SDG.Move_Speed < 0)
                    {
                        SDG.Image++;
                        if (SDG.Image > image_covers.Length - 1) SDG.Image = 0;
                    }
                    else
                    {
                        SDG.Image--;
                        if (SDG.Image < 0) SDG.Image = image_covers.Length - 1;
                    }

                    SDG.Move_Amount = 0;
                }
            }
            else SDG.Move_Amount = 0;

            #endregion

            #region Navigation

            if (Control.DPad.Left == ButtonState.Pressed)
            {
                // Moves start only when no slide is running and the zoom has fully retracted
                // (Zoom_Timer 0).
                if (SDG.Zoom_Timer == 0 && SDG.Move_Duration == 0)
                {
                    SDG.Move_Duration = SDG.Duration_Max;
                    SDG.Move_Speed = SDG.Speed_Dpad;
                    SDG.Move_Amount = 0;

                    #region Audio

                    MySoundBank.PlayCue("nav");

                    #endregion
                }
            }
            else if (Control.DPad.Right == ButtonState.Pressed)
            {
                if (SDG.Zoom_Timer == 0 && SDG.Move_Duration == 0)
                {
                    SDG.Move_Duration = SDG.Duration_Max;
                    SDG.Move_Speed = -SDG.Speed_Dpad;
                    SDG.Move_Amount = 0;

                    #region Audio

                    MySoundBank.PlayCue("nav");

                    #endregion
                }
            }
            else if (Control.ThumbSticks.Left.X != 0)
            {
                if (SDG.Zoom_Timer == 0 && SDG.Move_Duration == 0)
                {
                    if (Control.ThumbSticks.Left.X < 0)
                    {
                        SDG.Move_Duration = SDG.Duration_Max;
                        SDG.Move_Speed = SDG.Speed_LS;
                        SDG.Move_Amount = 0;

                        #region Audio

                        MySoundBank.PlayCue("nav");

                        #endregion
                    }

                    if (Control.ThumbSticks.Left.X > 0)
                    {
                        SDG.Move_Duration = SDG.Duration_Max;
                        SDG.Move_Speed = -SDG.Speed_LS;
                        SDG.Move_Amount = 0;

                        #region Audio

                        MySoundBank.PlayCue("nav");

                        #endregion
                    }
                }
            }
            else if (Control.Buttons.Back == ButtonState.Pressed)
            {
                if (Old_Control.Buttons.Back == ButtonState.Released)
                {
                    // Back first unzooms a zoomed cover. It leaves to the title only once the zoom
                    // animation has returned to 0.
                    if (SDG.Move_Duration == 0 && SDG.Is_Zoomed) SDG.Is_Zoomed = false;   //if not moving Off
                    else if (SDG.Zoom_Timer == 0) FadeTo(state.Title); //if not transitioning to title

                    #region Audio

                    MySoundBank.PlayCue("click");

                    #endregion
                }
            }
            else if (Control.Buttons.A == ButtonState.Pressed)
            {
                if (SDG.Move_Duration == 0 && Old_Control.Buttons.A == ButtonState.Released)  //if moving, no action on covers
                {
                    if (!SDG.Is_Zoomed)
                    {
                        SDG.Is_Zoomed = true;

                        SDG.Zoom_Timer = 0;
                    }
                    else SDG.Is_Zoomed = false;

                    #region Audio

                    MySoundBank.PlayCue("click");

                    #endregion
                }
            }
            else if (Control.Buttons.B == ButtonState.Pressed)
            {
                if (Old_Control.Buttons.B == ButtonState.Released)
                {
                    if (SDG.Move_Duration == 0 && SDG.Is_Zoomed) SDG.Is_Zoomed = false;   //if not moving Off
                    else if (SDG.Zoom_Timer == 0) FadeTo(state.Title); //if not transitioning to title

                    #region Audio

                    MySoundBank.PlayCue("click");

                    #endregion
                }
            }

            // Zoom_Timer ramps toward Zoom_Timer_Max while zoomed and back to 0 otherwise.
            // SDG_Draw uses the ratio to grow the cover from the row to the screen centre.
            if (SDG.Is_Zoomed)
            {
                if (SDG.Zoom_Timer < SDG.Zoom_Timer_Max) SDG.Zoom_Timer++;
            }
            else if (SDG.Zoom_Timer > 0) SDG.Zoom_Timer--;

            #endregion
        }

        void SDG_Draw()
        {
            int y = 300;
            int height = 154;

            spriteBatch.Draw(image_sdg_back, Vector2.Zero, Color.White);

            spriteBatch.Draw(image_sdg_coin, new Vector2(640, 467), null, Color.White, MathHelper.ToRadians(Coin), new Vector2(image_sdg_coin.Width / 2, image_sdg_coin.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.Draw(image_sdg_logo, new Vector2(640, 467), null, Color.White, 0, new Vector2(image_sdg_logo.Width / 2, image_sdg_logo.Height / 2), 1, SpriteEffects.None, 0);

            spriteBatch.Draw(image_sdg_bar, new Vector2(640 - image_sdg_bar.Width / 2, 72), Color.White);

            spriteBatch.DrawString(Font, Titles[SDG.Image], new Vector2(640, 72 + image_sdg_bar.Height / 2), Color.White, 0, new Vector2(Font.MeasureString(Titles[SDG.Image]).X / 2, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);

            // Duration_Max is also the spacing between covers: cover i sits at 640 + (i - Image) *
            // Duration_Max + Move_Amount. One full slide therefore shifts the row by exactly one
            // slot. Scale falls by .0001 per pixel from centre, so a cover 300 px out draws at
            // .22.
            for (int i = 0; i < image_covers.Length; i++)
            {
                if (SDG.Move_Duration > 0)
                {
                    if (i == SDG.Image)
                        spriteBatch.Draw(image_covers[i], new Vector2(640 + i * SDG.Duration_Max - SDG.Image * SDG.Duration_Max + SDG.Move_Amount, y), null, Color.White, 0, new Vector2(image_covers[i].Width / 2, image_covers[i].Height / 2), MathHelper.Lerp(.25f - .0001f * System.Math.Abs(640 + i * SDG.Duration_Max - SDG.Image * SDG.Duration_Max + SDG.Move_Amount - 640), .3f, (float)SDG.Move_Duration / SDG.Duration_Max), SpriteEffects.None, 0);
                    else if (SDG.Move_Amount < 0 && i == SDG.Image + 1)
                        spriteBatch.Draw(image_covers[i], new Vector2(640 + i * SDG.Duration_Max - SDG.Image * SDG.Duration_Max + SDG.Move_Amount, y), null, Color.White, 0, new Vector2(image_covers[i].Width / 2, image_covers[i].Height / 2), MathHelper.Lerp(.3f, .25f - .0001f * System.Math.Abs(640 + i * SDG.Duration_Max - SDG.Image * SDG.Duration_Max + SDG.Move_Amount - 640), (float)SDG.Move_Duration / SDG.Duration_Max), SpriteEffects.None, 0);
                    else if (SDG.Move_Amount > 0 && i == SDG.Image - 1)
                        spriteBatch.Draw(image_covers[i], new Vector2(640 + i * SDG.Duration_Max - SDG.Image * SDG.Duration_Max + SDG.Move_Amount, y), null, Color.White, 0, new Vector2(image_covers[i].Width / 2, image_covers[i].Height / 2), MathHelper.Lerp(.3f, .25f - .0001f * System.Math.Abs(640 + i * SDG.Duration_Max - SDG.Image * SDG.Duration_Max + SDG.Move_Amount - 640), (float)SDG.Move_Duration / SDG.Duration_Max), SpriteEffects.None, 0);
                    else
                        spriteBatch.Draw(image_covers[i], new Vector2(640 + i * SDG.Duration_Max - SDG.Image * SDG.Duration_Max + SDG.Move_Amount, y), null, Color.White, 0, new Vector2(image_covers[i].Width / 2, image_covers[i].Height / 2), .25f - .0001f * System.Math.Abs(640 + i * SDG.Duration_Max - SDG.Image * SDG.Duration_Max + SDG.Move_Amount - 640), SpriteEffects.None, 0);
                }
                else spriteBatch.Draw(image_covers[i], new Vector2(640 + i * SDG.Duration_Max - SDG.Image * SDG.Duration_Max + SDG.Move_Amount, y), null, Color.White, 0, new Vector2(image_covers[i].Width / 2, image_covers[i].Height / 2), .25f - .0001f * System.Math.Abs(640 + i * SDG.Duration_Max - SDG.Image * SDG.Duration_Max + SDG.Move_Amount - 640), SpriteEffects.None, 0);
            }

            // The centre cover is drawn again at .3 on top of the row, so it overlaps its smaller
            // neighbours. During a slide the incoming neighbour is redrawn on top instead.
            if (SDG.Move_Duration == 0) spriteBatch.Draw(image_covers[SDG.Image], new Vector2(640, y), null, Color.White, 0, new Vector2(image_covers[SDG.Image].Width / 2, image_covers[SDG.Image].Height / 2), .3f, SpriteEffects.None, 0);
            else
            {
                int i;
                if (SDG.Move_Speed < 0) i = SDG.Image + 1;
                else i = SDG.Image - 1;

                if (i < 0) i = image_covers.Length - 1;
                if (i > image_covers.Length - 1) i = 0;

                spriteBatch.Draw(image_covers[i], new Vector2(640 + i * SDG.Duration_Max - SDG.Image * SDG.Duration_Max + SDG.Move_Amount, y), null, Color.White, 0, new Vector2(image_covers[i].Width / 2, image_covers[i].Height / 2), MathHelper.Lerp(.3f, .25f - .0001f * System.Math.Abs(640 + i * SDG.Duration_Max - SDG.Image * SDG.Duration_Max + SDG.Move_Amount - 640), (float)SDG.Move_Duration / SDG.Duration_Max), SpriteEffects.None, 0);
            }

            for (int i = 0; i < image_covers.Length; i++)
            {
                spriteBatch.Draw(image_covers[i], new Vector2(64 + i * SDG.Width, height), null, Color.White, 0, new Vector2(0, image_covers[i].Height / 2), SDG.Scale, SpriteEffects.None, 0);
            }

            spriteBatch.Draw(image_sdg_arrow, new Vector2(64 + image_covers[0].Width / 2 * SDG.Scale + SDG.Image * SDG.Width, height + image_covers[0].Height / 2 * SDG.Scale), null, Color.LightGreen, 0, new Vector2(image_sdg_arrow.Width / 2, 0), 1, SpriteEffects.None, 0);

            spriteBatch.Draw(image_sdg_controls, new Vector2(640, 648 - image_sdg_controls.Height), null, Color.White, 0, new Vector2(image_sdg_controls.Width / 2, 0), 1, SpriteEffects.None, 0);

            spriteBatch.Draw(image_control_back, new Vector2(128, 648 - image_control_back.Height / 2), null, Color.White, 0, new Vector2(0, image_control_back.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "BACK", new Vector2(128 + image_control_back.Width + 5, 648 - image_control_back.Height / 2 + 2), Color.White, 0, new Vector2(0, Font.MeasureString("0").Y / 2), .75f, SpriteEffects.None, 0);

            // Position moves from the row (y 300) to the screen centre (y 360) while scale grows
            // from .3 to 1.
            if (SDG.Zoom_Timer > 0) spriteBatch.Draw(image_covers[SDG.Image], Vector2.Lerp(new Vector2(640, y), new Vector2(640, 360), SDG.Zoom_Timer / SDG.Zoom_Timer_Max), null, Color.White, 0, new Vector2(image_covers[SDG.Image].Width / 2, image_covers[SDG.Image].Height / 2), MathHelper.Lerp(.3f, 1, SDG.Zoom_Timer / SDG.Zoom_Timer_Max), SpriteEffects.None, 0);
        }
        #endregion

        #region Game

        void Play_Nav()
        {
            Control = GamePad.GetState((PlayerIndex)Primary_Pad);

            #region Check For Disconnected Controller

            // The message box blocks navigation until dismissed, because Update skips navigation
            // while Error.Show is set.
            if (!Control.IsConnected) Error_Call((PlayerIndex)Primary_Pad, "GAMEPAD " + (Primary_Pad + 1) + " DISCONNECTED", "Your Xbox 360 Gamepad has become disconnected!", new List<string>() { "Ok" }, MessageBoxIcon.Alert);

            #endregion

            #region Pause

            if (!Pause)
            {
                if (Control.Buttons.Start == ButtonState.Pressed && Old_Control.Buttons.Start == ButtonState.Released)
                {
                    Pause_Game();

                    #region Audio

                    MySoundBank.PlayCue("click");

                    #endregion

                }
            }
            else
            {
                if (Control.Buttons.Start == ButtonState.Pressed && Old_Control.Buttons.Start == ButtonState.Released
                    || Control.Buttons.B == ButtonState.Pressed && Old_Control.Buttons.B == ButtonState.Released)
                {
                    #region Checks For Controller Stuck in Marketplace

                    // Syncing Old_Control stops the press that unpaused from also counting as a
                    // fresh edge later in this method. Without it, the B press that closes the
                    // pause would also pass the B check below and fade to the title in the same
                    // frame.
                    Old_Control = Control;

                    #endregion

                    UnPause_Game();

                    #region Audio

                    MySoundBank.PlayCue("click");

                    #endregion
                }

                Pause_Counter++;
                // Pause_Counter cycles 0..30. Play_Draw shows PAUSE while it is under 15, so the
                // word blinks.
                if (Pause_Counter > 30) Pause_Counter = 0;
            }

            #endregion

            if (!Pause)
            {
                #region Iterate Timers Per Level

                if (Winter)
                {
                    if (Control.Buttons.A == ButtonState.Pressed)
                    {
                        if (Old_Control.Buttons.A == ButtonState.Released)
                        {
                            Day = !Day;

                            // Resetting Fade_Counter brings the arrows and the day/night hint
                            // back. They then fade out over Fade_Counter_Max (600) frames.
                            Fade_Counter = Fade_Counter_Max;

                            #region Audio

                            MySoundBank.PlayCue("click");

                            #endregion
                        }
                    }

                    // Day_Night_Counter moves one step per frame between 0 and 60, so a day/night
                    // switch eases over 60 frames. It drives the night overlay, up to .6 alpha,
                    // and the lights scale from 2 down to 1.
                    if (Day && Day_Night_Counter > 0) Day_Night_Counter--;
                    if (!Day && Day_Night_Counter < 60) Day_Night_Counter++;

                    if (Winter)
                    {
                        if (Control.ThumbSticks.Left.X < 0 && Old_Control.ThumbSticks.Left.X == 0 || Control.DPad.Left == ButtonState.Pressed && Old_Control.DPad.Left == ButtonState.Released)
                        {
                            // The outgoing theme image is kept as a sliding flip, so it moves off
                            // screen over the newly drawn one.
                            Flip.Add(new flip(image_theme[Theme], -50));

                            Theme++;
                            if (Theme > image_theme.Length - 1) Theme = 0;

                            Fade_Counter = Fade_Counter_Max;

                            #region Audio

                            MySoundBank.PlayCue("slide");

                            #endregion

                        }
                        if (Control.ThumbSticks.Left.X > 0 && Old_Control.ThumbSticks.Left.X == 0 || Control.DPad.Right == ButtonState.Pressed && Old_Control.DPad.Right == ButtonState.Released)
                        {
                            Flip.Add(new flip(image_theme[Theme], 50));

                            Theme--;
                            if (Theme < 0) Theme = image_theme.Length - 1;

                            Fade_Counter = Fade_Counter_Max;

                            #region Audio

                            MySoundBank.PlayCue("slide");

                            #endregion
                        }
                    }

                    #region Audio

                    // A Cue instance plays once, so a new one is fetched to loop the track after
                    // it ends.
                    if (!Music.IsPlaying)
                    {
                        Music = MySoundBank.GetCue("xmas");
                        Music.Play();
                    }

                    #endregion
                }
                else
                {
                    // The first line waits 120 frames. Cues named "1".."17" then play in turn,
                    // each starting when the last has finished, and wrap from 18 back to 1.
                    if (Wait_To_Speak < 120) Wait_To_Speak++;
                    else
                    {
                        #region Audio

                        if (!VO.IsPlaying)
                        {
                            VO = MySoundBank.GetCue(Prineza_Cue.ToString());
                            VO.Play();

                            Prineza_Cue++;
                            if (Prineza_Cue == 18) Prineza_Cue = 1;
                        }
                        #endregion
                    }

                    Cloud_Move();
                }

                Flake_Move();
                Flip_Move();

                Pulse += .1f;
                if (Pulse >= 360) Pulse -= 360;

                if (Fade_Counter > 0) Fade_Counter--;

                #endregion
            }

            #region Xbox LIVE Marketplace

            #region Trial Timer

            // Trial_Counter ramps to 300, fading the trial banner in over 300 frames.
            if (Guide.IsTrialMode)
            {
                if (Trial_Counter < Trial_Counter_Max) Trial_Counter++;

                if (Control.Buttons.X == ButtonState.Pressed && Old_Control.Buttons.X == ButtonState.Released)
                {
                    if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null
                        &&Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].IsSignedInToLive == true
                        && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Privileges.AllowPurchaseContent == true)
                    {
                        Menu_Selection = 0;

                        #region Audio

                        MySoundBank.PlayCue("click");

                        #endregion

                        Guide.ShowMarketplace((PlayerIndex)Primary_Pad);
                    }
                    else
                    {
                        Error_Call((PlayerIndex)Primary_Pad,
                                   "MESSAGE FOR PLAYER " + (Primary_Pad + 1),
                                   "A signed in gamer profile is required to unlock the full game.  A LIVE profile is also required.  There are no profiles currently signed in, or the profile is not signed in to LIVE.",
                                   new List<string>() { "Ok" },
                                   MessageBoxIcon.Alert);
                    }
                }
            }
            #endregion

            #endregion

            #region User Navigation

            if (Control.Buttons.B == ButtonState.Pressed && Old_Control.Buttons.B == ButtonState.Released) FadeTo(state.Title);  //Return To Title Screen

            if (Control.Buttons.Back == ButtonState.Pressed && Old_Control.Buttons.Back == ButtonState.Released)
            {
                // The "WARNING" title routes this box's answer in Error_Show. Button index 1
                // returns to the title.
                Error_Call((PlayerIndex)Primary_Pad,
                           "WARNING",
                           "QUIT?",
                           new List<string>() { "Keep Playing", "Return To Title Screen" },
                           MessageBoxIcon.Warning);

                #region Audio

                MySoundBank.PlayCue("click");

                #endregion
            }

            #endregion
        }

        void Play_Draw()
        {
            if (!Pause)
            {
                if (Winter)
                {

                    spriteBatch.Draw(image_theme[Theme], Vector2.Zero, Color.White);

                    Flip_Draw();

                    // The night tint is dark blue, reaching .6 alpha at full night (counter 60).
                    spriteBatch.Draw(image_box, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 32) * MathHelper.Lerp(0, .6f, Day_Night_Counter / 60));
                }
                else
                {
                    spriteBatch.Draw(image_background, Vector2.Zero, Color.White);
                    Cloud_Draw();
                }

                Flake_Draw();

                if (Winter)
                {
                    spriteBatch.Draw(image_lights, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_lights.Width / 2, image_lights.Height / 2), MathHelper.Lerp(2, 1, Day_Night_Counter / 60), SpriteEffects.None, 0);
                    // The side arrows sway 5 px in and out, mirrored on the left.
                    spriteBatch.Draw(image_arrow, new Vector2(1152 + (float)Math.Sin(Pulse) * 5, 360), null, Color.White * MathHelper.Lerp(0, 1, Fade_Counter / Fade_Counter_Max), 0, new Vector2(image_arrow.Width / 2, image_arrow.Height / 2), 1, SpriteEffects.None, 0);
                    spriteBatch.Draw(image_arrow, new Vector2(128 - (float)Math.Sin(Pulse) * 5, 360), null, Color.White * MathHelper.Lerp(0, 1, Fade_Counter / Fade_Counter_Max), 0, new Vector2(image_arrow.Width / 2, image_arrow.Height / 2), 1, SpriteEffects.FlipHorizontally, 0);
                    spriteBatch.Draw(image_day_night, new Vector2(640, 550), null, Color.White * MathHelper.Lerp(0, 1, Fade_Counter / Fade_Counter_Max), 0, new Vector2(image_day_night.Width / 2, image_day_night.Height / 2), 1, SpriteEffects.None, 0);
                }

                if (Guide.IsTrialMode) spriteBatch.Draw(image_trial, new Vector2(640, 360), null, Color.White * MathHelper.Lerp(0f, 1f, Trial_Counter / Trial_Counter_Max), 0, new Vector2(image_trial.Width / 2, image_trial.Height / 2), 1, SpriteEffects.None, 0);
            }
            else
            {
                // During a Guide pause nothing is drawn, leaving the cleared black screen under
                // the Guide.
                if (!Guide_Paused)
                {
                    spriteBatch.Draw(image_sdg_bar, new Vector2(640 - image_sdg_bar.Width / 2, 360 - image_sdg_bar.Height / 2), Color.White);

                    if (Pause_Counter < 15)
                    {
                        spriteBatch.DrawString(Font, "PAUSE", new Vector2(640 - Font.MeasureString("PAUSE").X / 2, 360 - Font.MeasureString("0").Y / 2 + 2), Color.Yellow, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                    }

                    spriteBatch.Draw(image_control_b, new Vector2(1152 - image_control_b.Width, 360 - image_control_b.Height / 2), Color.White);
                    spriteBatch.DrawString(Font, "RETURN", new Vector2(1152 - image_control_b.Width - 5 - Font.MeasureString("RETURN").X, 360 - Font.MeasureString("0").Y / 2 + 2), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);

                    spriteBatch.Draw(image_control_back, new Vector2(128, 360 - image_control_back.Height / 2), Color.White);
                    spriteBatch.DrawString(Font, "TITLE", new Vector2(128 + image_control_back.Width + 5, 360 - Font.MeasureString("0").Y / 2 + 2), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                }
            }
        }

        void Cloud_Move()
        {
            for (int i = 0; i < Cloud.Count; i++)
            {
                Cloud[i].Position.X -= Cloud[i].Speed;

                // A cloud is recycled once its centre is half its width past the left edge,
                // meaning fully off screen.
                if (Cloud[i].Position.X < -image_cloud[Cloud[i].Num].Width / 2)
                {
                    // Takes the next image from the shuffled pool and respawns just past the right
                    // edge at a random height and speed.
                    Cloud[i].Num = Cloud_Pool[Num];
                    Num++;

                    if (Num >= image_cloud.Length - 1)
                        Num = 0;

                    Cloud[i].Position = new Vector2(1280 + image_cloud[Cloud[i].Num].Width / 2, MyMath.Lerp(0, 720));
                    Cloud[i].Speed = MyMath.Lerp(Speed_Min, Speed_Max);

                    // Re-sorting by speed keeps slow clouds drawn first. Cloud_Draw makes slow
                    // clouds fainter, so they sit behind the fast ones.
                    Cloud.Sort(delegate(cloud c1, cloud c2) { return c1.Speed.CompareTo(c2.Speed); });
                }
            }
        }

        void Cloud_Draw()
        {
            for (int i = 0; i < Cloud.Count; i++)
            {
                // Alpha maps speed onto 0..1. With Speed_Min 1 and Speed_Max 2, a cloud at speed
                // 1.5 draws at half opacity.
                spriteBatch.Draw(image_cloud[Cloud[i].Num], Cloud[i].Position, null, Color.White * MathHelper.Lerp(0, 1, (Cloud[i].Speed - Speed_Min) / (Speed_Max - Speed_Min)), 0, new Vector2(image_cloud[Cloud[i].Num].Width / 2, image_cloud[Cloud[i].Num].Height / 2), 1, SpriteEffects.None, 0);
            }
        }

        void Flake_Move()
        {
            // Ten flakes are spawned every frame, anywhere across the width and from 150 px above
            // the top to y 570, at speeds .5 to 5.
            for (int i = 0; i < 10; i++)
                Flake.Add(new flake(new Vector2(MyMath.GetRandomInteger(0, 1280), MyMath.GetRandomInteger(-150, 570)), MyMath.Lerp(.5f, 5)));

            for (int i = 0; i < Flake.Count; i++)
            {
                // The sideways drift is a product of two sines, so a flake moves at most 1 px
                // sideways per frame.
                Flake[i].Position.X += (float)Math.Sin(Flake[i].Position.Y / 250) * (float)Math.Sin(Flake[i].Position.X / 10);
                Flake[i].Position.Y += Flake[i].Speed;

                Flake[i].Rotation--;

                // A flake fades in for 30 frames, then its Life counts down. It is removed once
                // Life reaches 0 or it falls below y 745.
                if (Flake[i].Fade_In < 30) Flake[i].Fade_In += 1;
                else Flake[i].Life--;

                if (Flake[i].Position.Y > 745 || Flake[i].Life <= 0)
                {
                    // Stepping i back keeps the loop on the element that shifted into the removed
                    // slot.
                    Flake.RemoveAt(i); i--;
                }
            }
        }

        void Flake_Draw()
        {
            for (int i = 0; i < Flake.Count; i++)
            {
                // Scale maps speed .5..5 onto .1..1, so faster flakes look nearer. Example: speed
                // 2.75 draws at .55.
                if (Flake[i].Fade_In < 30) spriteBatch.Draw(image_flake[Flake[i].Flake], Flake[i].Position, null, Color.White * MathHelper.Lerp(0, 1, Flake[i].Fade_In / 30), MathHelper.ToRadians(Flake[i].Rotation), new Vector2(image_flake[Flake[i].Flake].Width / 2, image_flake[Flake[i].Flake].Height / 2), MathHelper.Lerp(.1f, 1, (Flake[i].Speed - .5f) / 4.5f), SpriteEffects.None, 0);
                else spriteBatch.Draw(image_flake[Flake[i].Flake], Flake[i].Position, null, Color.White * MathHelper.Lerp(0, 1, Flake[i].Life / Flake[i].Life_Max), MathHelper.ToRadians(Flake[i].Rotation), new Vector2(image_flake[Flake[i].Flake].Width / 2, image_flake[Flake[i].Flake].Height / 2), MathHelper.Lerp(.1f, 1, (Flake[i].Speed - .5f) / 4.5f), SpriteEffects.None, 0);
            }
        }

        void Flip_Move()
        {
            for (int i = 0; i < Flip.Count; i++)
            {
                Flip[i].X += Flip[i].Speed;

                // Flips are dropped once they slide a full screen width either way. The same
                // step-back keeps the index on the shifted element.
                if (Flip[i].X < -1280 || Flip[i].X > 1280) { Flip.RemoveAt(i); i--; }
            }
        }

        void Flip_Draw()
        {
            for (int i = 0; i < Flip.Count; i++)
            {
                // Opacity falls off linearly with distance from x 0. At |X| 640 the flip draws at
                // half alpha.
                spriteBatch.Draw(Flip[i].Image, new Vector2(Flip[i].X, 0), Color.White * MathHelper.Lerp(1, 0, (float)Math.Abs(Flip[i].X) / 1280));
            }
        }

        #endregion

        #region Highscores

        void Highscores_Init()
        {
            for (int i = 0; i < Highscore.Score.Length; i++)
            {
                Highscore.Display[i] = Highscore.Score[i].Score1.ToString();
                // Caps each name at 400 px wide. A name measuring 800 px at scale 1 draws at .5.
                // An empty name measures 0, and 400 / 0f is +Infinity, so it falls back to .75.
                Highscore.Scale[i] = MathHelper.Min(.75f, 400 / Font.MeasureString(Highscore.Score[i].Name).X);
            }
        }

        void Highscores_Nav()
        {
            Control = GamePad.GetState((PlayerIndex)Primary_Pad);

            if (SaveGameRequested == 0 && (Control.Buttons.Back == ButtonState.Pressed && Old_Control.Buttons.Back == ButtonState.Released
                || Control.Buttons.B == ButtonState.Pressed && Old_Control.Buttons.B == ButtonState.Released))
            {
                FadeTo(state.Title);

                #region Audio

                MySoundBank.PlayCue("click");

                #endregion
            }
        }

        void Highscores_Draw()
        {
            spriteBatch.DrawString(Font, "NAME", new Vector2(540, 213), new Color(128, 0, 0), 0, new Vector2(Font.MeasureString("NAME").X, Font.MeasureString("0").Y / 2), .6f, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "SCORE", new Vector2(640, 213), new Color(128, 0, 0), 0, new Vector2(Font.MeasureString("SCORE").X / 2, Font.MeasureString("0").Y / 2), .6f, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "CHAIN", new Vector2(740, 213), new Color(128, 0, 0), 0, new Vector2(0, Font.MeasureString("0").Y / 2), .6f, SpriteEffects.None, 0);

            for (int i = 0; i < Highscore.Score.Length; i++)
            {
                // Rows are 42 px apart from y 255. Names are right-aligned to x 540, scores
                // centred on 640, and Score2 left-aligned from x 740.
                spriteBatch.DrawString(Font, Highscore.Score[i].Name, new Vector2(540, i * 42 + 255), Color.White, 0, new Vector2(Font.MeasureString(Highscore.Score[i].Name).X, Font.MeasureString("0").Y / 2), Highscore.Scale[i], SpriteEffects.None, 0);
                spriteBatch.DrawString(Font, Highscore.Display[i], new Vector2(640, i * 42 + 255), Color.White, 0, new Vector2(Font.MeasureString(Highscore.Display[i]).X / 2, Font.MeasureString("0").Y / 2), .75f, SpriteEffects.None, 0);
                spriteBatch.DrawString(Font, Highscore.Score[i].Score2.ToString(), new Vector2(740, i * 42 + 255), Color.White, 0, new Vector2(0, Font.MeasureString("0").Y / 2), .75f, SpriteEffects.None, 0);
            }

            if (SaveGameRequested == 0)
            {
                spriteBatch.Draw(image_control_back, new Vector2(1152 - image_control_back.Width, 648 - image_control_back.Height / 2), null, Color.White, 0, new Vector2(0, image_control_back.Height / 2), 1, SpriteEffects.None, 0);
                spriteBatch.DrawString(Font, "BACK", new Vector2(1152 - image_control_back.Width - 5 - Font.MeasureString("BACK").X * .75f, 648 - image_control_back.Height / 2 + 2), Color.White, 0, new Vector2(0, Font.MeasureString("0").Y / 2), .75f, SpriteEffects.None, 0);
            }
        }

        void Highscores_Name_Entry()
        {
            #region Check For New Highscore

            if (Highscore.Keyboard_Result == null)
            {
                Highscore.New = false;

                // A score qualifies only if it beats the lowest of the stored entries, which sits
                // in the last slot.
                if (!Highscore.Entered && Score1 > Highscore.Score[Highscore.Score.Length - 1].Score1)
                {
                    Highscore.Entered = true;
                    Highscore.New = true;
                }
            }

            // After the entry completes, Keyboard_Result is null again, so New is false while
            // Entered is still true. That one-time combination schedules the save.
            if (!Highscore.New && Highscore.Entered)
            {
                Highscore.Entered = false;

                SaveGameRequested = 30;
            }

            #endregion

            #region Highscore

            if (Highscore.New)
            {
                if (Highscore.Keyboard_Result == null)
                {
                    try
                    {
                        if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] == null)
                            Highscore.Keyboard_Result = Guide.BeginShowKeyboardInput((PlayerIndex)Primary_Pad, "NEW HIGHSCORE!", "Enter Name", "Player " + Primary_Pad, null, null);
                        else Highscore.Keyboard_Result = Guide.BeginShowKeyboardInput((PlayerIndex)Primary_Pad, "NEW HIGHSCORE!", "Enter Name", Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Gamertag, null, null);
                    }
                    catch
                    {
                        // If the keyboard cannot open, clearing Entered makes the next call detect
                        // the score again and retry.
                        Highscore.Entered = false;
                    }
                }
                else
                {
                    if (Highscore.Keyboard_Result.IsCompleted)
                    {
                        string tmp_name = Guide.EndShowKeyboardInput(Highscore.Keyboard_Result);
                        // A cancelled keyboard returns null. The name then falls back to the
                        // gamertag, or "Player " with the 0-based pad number.
                        if (tmp_name == null)
                        {
                            if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] == null)
                                tmp_name = "Player " + Primary_Pad;
                            else tmp_name = Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Gamertag;
                        }

                        // Names are cut to 15 characters.
                        if (tmp_name.Length > 15) tmp_name = tmp_name.Remove(15, tmp_name.Length - 15);

                        // The new score overwrites the lowest entry, then a descending sort moves
                        // it to its rank. Ties come out in no fixed order because List.Sort is not
                        // stable.
                        if (Score1 > Highscore.Score[Highscore.Score.Length - 1].Score1)
                        {
                            Highscore.Score[Highscore.Score.Length - 1].Name = tmp_name;
                            Highscore.Score[Highscore.Score.Length - 1].Score1 = Score1;
                            Highscore.Score[Highscore.Score.Length - 1].Score2 = Score2;

                            List<score> tmp_list = new List<score>();
                            for (int i = 0; i < Highscore.Score.Length; i++) tmp_list.Add(Highscore.Score[i]);

                            tmp_list.Sort(delegate(score s1, score s2) { return s2.Score1.CompareTo(s1.Score1); });

                            for (int i = 0; i < Highscore.Score.Length; i++) Highscore.Score[i] = tmp_list[i];
                        }

                        Highscore.Keyboard_Result = null;
                    }
                }
            }

            #endregion

            // A value of exactly 30 means the save was just scheduled, so the game shows the
            // table. Otherwise no entry is in progress and it returns to the title.
            if (!Highscore.New || SaveGameRequested == 30)
            {
                if (SaveGameRequested == 30) FadeTo(state.Highscores);
                else FadeTo(state.Title);
            }
        }

        #endregion

        #region Draw Menus

        void Draw_Main_Menu_Short()
        {
            int x = 500;
            int x2 = x + 30;
            int gap = 40;
            int y = 400;

            spriteBatch.Draw(image_control_a, new Vector2(x, y), null, Color.White, 0, new Vector2(image_control_a.Width / 2, image_control_a.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "Play", new Vector2(x2, y), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);

            spriteBatch.Draw(image_control_y, new Vector2(x, y + gap), null, Color.White, 0, new Vector2(image_control_x.Width / 2, image_control_x.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "Bright Pixel Studio", new Vector2(x2, y + gap), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);

            if (Guide.IsTrialMode)
            {
                spriteBatch.Draw(image_control_b, new Vector2(x, y + gap * 2), null, Color.White, 0, new Vector2(image_control_b.Width / 2, image_control_b.Height / 2), 1, SpriteEffects.None, 0);
                if (Music_Is_On) spriteBatch.DrawString(Font, "Music (on)", new Vector2(x2, y + gap * 2), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
                else spriteBatch.DrawString(Font, "Music (off)", new Vector2(x2, y + gap * 2), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);

                spriteBatch.Draw(image_control_x, new Vector2(x, y + gap * 3), null, Color.White, 0, new Vector2(image_control_x.Width / 2, image_control_x.Height / 2), 1, SpriteEffects.None, 0);
                spriteBatch.DrawString(Font, "Unlock Full Game", new Vector2(x2, y + gap * 3), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            }
            else
            {
                spriteBatch.Draw(image_control_b, new Vector2(x, y + gap * 2), null, Color.White, 0, new Vector2(image_control_b.Width / 2, image_control_b.Height / 2), 1, SpriteEffects.None, 0);
                if (Music_Is_On) spriteBatch.DrawString(Font, "Music (on)", new Vector2(x2, y + gap * 2), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
                else spriteBatch.DrawString(Font, "Music (off)", new Vector2(x2, y + gap * 2), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            }
        }

        void Draw_Main_Menu_Long()
        {
            int x = 200;
            int gap = 40;
            int y = 250;

            int stop;
            // Outside trial mode the last item, "Unlock Full Game", is left out.
            if (Guide.IsTrialMode) stop = Menu_Items.Length;
            else stop = Menu_Items.Length - 1;

            for (int i = 0; i < stop; i++)
            {
                if (Menu_Items[i] == "Music")
                {
                    if (Music_Is_On) spriteBatch.DrawString(Font, Menu_Items[i] + " (on)", new Vector2(x, i * gap + y), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
                    else spriteBatch.DrawString(Font, Menu_Items[i] + " (off)", new Vector2(x, i * gap + y), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
                }
                else spriteBatch.DrawString(Font, Menu_Items[i], new Vector2(x, i * gap + y), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);

                // The pointer sways up to 1 px sideways with Pulse, and rows are 40 px apart
                // starting at y 250.
                if (i == Menu_Selection) spriteBatch.Draw(image_menu_pointer, new Vector2(x - image_menu_pointer.Width - 5 + (float)Math.Sin(Pulse), i * gap + y - image_menu_pointer.Height / 2), Color.White);
            }
        }

        #endregion

        #region Frame Extensions

        void FadeTo(state next_state)
        {
            // Restarts the fade from wherever Fade is now. The target state takes effect at the
            // peak, in FadeScreen.
            TargetState = next_state;
            Fade_Target = Fade_Speed;
        }

        /// <summary>
        /// Runs from Draw, once per drawn frame, and holds still while a save is pending. Fade
        /// climbs from 0 to Fade_Target, swaps State at the peak, runs that state's init, then
        /// clears Fade_Target so Fade falls back to 0. With Fade_Speed 15 a transition is 15 frames
        /// darkening and 15 frames clearing. Update skips all navigation until both values are 0
        /// again, so input is ignored for the whole transition.
        /// </summary>
        void FadeScreen()
        {
            if (SaveGameRequested == 0)
            {
                if (Fade < Fade_Target)
                {
                    Fade++;

                    if (Fade >= Fade_Target)
                    {
                        Fade = Fade_Target;

                        // State changes only at full black, so the init calls below rebuild the
                        // new screen while the overlay hides it.
                        State = TargetState;

                        if (State == state.SDG) SDG_Init();
                        if (State == state.Title) Init_Title();
                        if (State == state.Play) Init_Level();
                        if (State == state.Highscores) Highscores_Init();

                        // Clearing the target here is what lets the else branch walk Fade back
                        // down to 0 on the following frames.
                        Fade_Target = 0;
                    }
                }
                else if (Fade >= Fade_Target)
                {
                    Fade--;

                    if (Fade <= Fade_Target)
                        Fade = Fade_Target;
                }
            }
        }

        void Pause_Game()
        {
            // Only cues that are actually playing are paused, so UnPause_Game resumes only those.
            if (Music.IsPlaying) Music.Pause();
            if (VO.IsPlaying) VO.Pause();

            Pause = true;
        }

        void UnPause_Game()
        {
            if (Music.IsPaused) Music.Resume();
            if (VO.IsPaused) VO.Resume();

            Pause = false;
            Guide_Paused = false;
        }

        /// <summary>
        /// Only records the request. The box opens from Error_Show on a later Update once the Guide
        /// is free, and Update skips all navigation while Error.Show is set.
        /// </summary>
        void Error_Call(PlayerIndex player, string title, string text, List<string> buttons, MessageBoxIcon alert)
        {
            Error.Player = player;

            Error.Show = true;
            Error.Requested = true;

            Error.Title = title;
            Error.Text = text;
            Error.Buttons = buttons;
            Error.Alert = alert;
        }

        void Error_Show()
        {
            if (Error.Show)
            {
                if (!Guide.IsVisible && Error.Requested)
                {
                    // If the Guide cannot open the box yet, the call throws and Requested stays
                    // true, so the box is retried on the next frame.
                    try
                    {
                        Error.Result = Guide.BeginShowMessageBox(Error.Player, Error.Title, Error.Text, Error.Buttons, 0, MessageBoxIcon.Alert, null, null);

                        Error.Requested = false;
                    }
                    catch { }
                }

                // Result is read only after BeginShowMessageBox has succeeded, because Requested
                // is cleared only on that path.
                if (!Error.Requested && Error.Result.IsCompleted)
                {
                    int? choice = null;

                    // The message box title is the routing key. Only the box titled "WARNING"
                    // reads a choice, and index 1 is its second button, "Return To Title Screen".
                    // Renaming the title or reordering the buttons in Play_Nav breaks this.
                    if (Error.Title == "WARNING")
                    {
                        choice = Guide.EndShowMessageBox(Error.Result);

                        if (choice != null)
                        {
                            switch (choice)
                            {
                                case 1:

                                    VO.Stop(AudioStopOptions.Immediate);
                                    VO = MySoundBank.GetCue("1");

                                    FadeTo(state.Title);

                                    break;
                            }
                        }
                    }
                    else if (Error.Title == "Select Storage Device" || Error.Title == "Memory Unit Removed")
                    {
                        if (Error.Title == "Memory Unit Removed") Error.No_Load = true;

                        DataLoaded = false;
                        StorageDeviceSelected = false;
                    }
                    else Guide.EndShowMessageBox(Error.Result);

                    Error.Show = false;
                }
            }
        }

        #endregion

        #region User Extensions

        void SaveData()
        {
            try
            {
                // Open a storage container.
                IAsyncResult Container_Result = Storage_Device.BeginOpenContainer(File_Name, null, null);

                // Wait for the WaitHandle to become signaled.
                Container_Result.AsyncWaitHandle.WaitOne();

                // The container is opened synchronously: WaitOne blocks the update thread until it
                // is ready.
                StorageContainer container = Storage_Device.EndOpenContainer(Container_Result);

                // Close the wait handle.
                Container_Result.AsyncWaitHandle.Close();

                // Add the container path.
                string path = File_Name + ".sav";

                // Delete the file if it already exists.
                if (container.FileExists(path)) container.DeleteFile(path);

                // Create the stream.
                Stream stream = container.CreateFile(path);

                XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));

                // savegamedata must be refreshed from Highscore before serialising, or the
                // previous contents are written.
                Save_Set();
                serializer.Serialize(stream, savegamedata);

                // Close the file.
                stream.Close();

                // Dispose the container.
                container.Dispose();
            }
            catch { }
        }

        void LoadData()
        {
            try
            {
                // Called every frame from Check_Profile until DataLoaded. The first call opens the
                // selector and returns. Later calls poll until it completes.
                if (!StorageDeviceSelected)
                {
                    Selector_Result = StorageDevice.BeginShowSelector((PlayerIndex)Primary_Pad, null, null);
                    StorageDeviceSelected = true;
                }
                else if (Selector_Result.IsCompleted)
                {
                    // EndShowSelector is taken only once. Later retries reuse the chosen device.
                    if (Storage_Device == null) Storage_Device = StorageDevice.EndShowSelector(Selector_Result);

                    // Open a storage container.
                    Container_Result = Storage_Device.BeginOpenContainer(File_Name, null, null);

                    // Wait for the WaitHandle to become signaled.
                    Container_Result.AsyncWaitHandle.WaitOne();

                    Storage_Container = Storage_Device.EndOpenContainer(Container_Result);

                    // Close the wait handle.
                    Container_Result.AsyncWaitHandle.Close();

                    // Check to see whether the save exists.
                    string path = File_Name + ".sav";

                    // With no save yet, the scores are reset and a save is scheduled 30 frames
                    // out, so a real file gets written.
                    if (!Storage_Container.FileExists(path))
                    {
                        // If not, create a file of data that can be saved.
                        Storage_Container.CreateFile(path);

                        Create_Set();

                        SaveGameRequested = 30;

                        // Dispose the container.
                        Storage_Container.Dispose();

                        DataLoaded = true;
                    }
                    else // Otherwise, open the file and make it into highscores.
                    {
                        // Open the file.
                        Stream stream = Storage_Container.OpenFile(path, FileMode.Open);

                        XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));

                        // Deserialising replaces savegamedata outright. Load_Set then copies it
                        // into Highscore and rebuilds the display strings.
                        savegamedata = (SaveGameData)serializer.Deserialize(stream);

                        Load_Set();

                        // Close the file.
                        stream.Close();

                        // Dispose the container.
                        Storage_Container.Dispose();

                        DataLoaded = true;
                    }
                }
            }
            catch
            {
                // Which field is still null shows how far loading got. No container result means
                // the device step failed. No container means opening it failed. Otherwise the file
                // itself could not be read.
                if (Container_Result == null)
                {
                    Error_Call((PlayerIndex)Primary_Pad,
                                "Load Cancelled",
                                "A Storage Device is required to play this game",
                                new List<string>() { "Ok" },
                                MessageBoxIcon.Warning);
                }
                else if (Storage_Container == null)
                {
                    Error_Call((PlayerIndex)Primary_Pad,
                                "Load Interrupted",
                                "The Storage Device was removed while loading",
                                new List<string>() { "Ok" },
                                MessageBoxIcon.Warning);
                }
                else
                {
                    Error_Call((PlayerIndex)Primary_Pad,
                                "Save Corrupt",
                                "Your SAVE file may have become corrupted.  Return to the Dashboard and delete " + File_Name + " from your Storage Device",
                                new List<string>() { "Ok" },
                                MessageBoxIcon.Warning);
                }

                // Any load failure sends the player back to PRESS START to choose again.
                Press_Start = true;
                FadeTo(state.Title);
            }
        }

        #region Xbox LIVE

        void Create_Set()
        {
            for (int i = 0; i < Highscore.Score.Length; i++)
            {
                Highscore.Score[i].Name = "........";
                Highscore.Score[i].Score1 = 0;
                Highscore.Score[i].Score2 = 0;
            }
        }

        void Load_Set()
        {
            for (int i = 0; i < Highscore.Score.Length; i++)
            {
                Highscore.Score[i].Name = savegamedata.Scores[i].Name;
                Highscore.Score[i].Score1 = savegamedata.Scores[i].Score1;
                Highscore.Score[i].Score2 = savegamedata.Scores[i].Score2;
            }

            Highscores_Init();
        }

        void Save_Set()
        {
            for (int i = 0; i < Highscore.Score.Length; i++)
            {
                savegamedata.Scores[i].Name = Highscore.Score[i].Name;
                savegamedata.Scores[i].Score1 = Highscore.Score[i].Score1;
                savegamedata.Scores[i].Score2 = Highscore.Score[i].Score2;
            }
        }

        void Check_Profile()
        {
            if (Uses_Data && !Press_Start && State != state.Load)
            {
                // Storage requires a signed-in, non-guest profile on Primary_Pad. Without one the
                // game drops back to PRESS START.
                if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] == null || Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].IsGuest)
                {
                    Press_Start = true;
                    FadeTo(state.Title);

                    if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].IsGuest)
                    {
                        Error_Call((PlayerIndex)Primary_Pad,
                                    "Guest Profile", "This game cannot be played using a GUEST profile.",
                                    new List<string>() { "Ok" },
                                    MessageBoxIcon.Warning);
                    }
                    else Guide.ShowSignIn(1, false);
                }
                else if (!DataLoaded) LoadData();
                else if (!Storage_Device.IsConnected)
                {
                    Press_Start = true;
                    FadeTo(state.Title);
                }
            }
        }

        void Check_Trial_Mode()
        {
            // Runs once when trial mode ends. The "Unlock Full Game" row then disappears, so the
            // selection resets to a row that still exists. I_Bought_The_Game latches so this
            // happens only once.
            if (!Guide.IsTrialMode && !I_Bought_The_Game)
            {
                Menu_Selection = 0;

                I_Bought_The_Game = true;
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
