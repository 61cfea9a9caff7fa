/*
 * Starts a fresh Game1 through a Pad in each test, presses virtual buttons and steps frames, then
 * reads private fields by reflection to check screens, menus, audio, themes and the Guide's boxes.
 * To_Play is the shared path from start-up through the title menu into a chosen item. Each Press
 * spends two frames, so the game sees both the press and the release before the next check. Fields
 * are found by name, so renaming one in Game1 breaks these tests only when they run.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace MineTra.Tests
{
    // What a player can do, from the start, one test each.
    public class PlayTests
    {
        /// <summary>
        /// Moves down item times from the top entry of the title menu, picks it with A and waits
        /// out the fade; item 0 reaches non-winter play, 1 winter play and 3 the SDG screen.
        /// </summary>
        static void To_Play(Pad pad, int item)
        {
            pad.To_Menu();
            for (int i = 0; i < item; i++) pad.Press(Pad.Down);
            pad.Press(Pad.A);
            pad.Settle();
        }

        [Fact]
        public void Start_loads_all_content_and_fades_to_the_splash()
        {
            using (Pad pad = new Pad())
            {
                // After a single frame the game is still on Load, with a 1280 by 720 back buffer.
                pad.Frames(1);
                Assert.Equal("Load", pad.State);
                Assert.Equal(1280, pad.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                Assert.Equal(720, pad.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);

                // By the fifth frame every texture in these four arrays is expected to be loaded.
                pad.Frames(4);
                foreach (string images in new[] { "image_covers", "image_cloud", "image_flake", "image_theme" })
                    Assert.All(pad.Get<Texture2D[]>(images), Assert.NotNull);

                pad.Settle();
                Assert.Equal("Splash", pad.State);
            }
        }

        [Fact]
        public void Splash_spins_the_coin_and_goes_to_the_title_after_120_frames()
        {
            using (Pad pad = new Pad())
            {
                // Five frames finish loading and Settle ends the fade, so the splash count starts
                // here; 100 frames later the screen is still Splash and the coin is at least 100.
                pad.Frames(5);
                pad.Settle();
                pad.Frames(100);
                Assert.Equal("Splash", pad.State);
                Assert.True(pad.Get<float>("Coin") >= 100);

                // Another 25 frames pass the 120 mark; Settle then waits out the fade into Title,
                // which opens on the press-start prompt.
                pad.Frames(25);
                pad.Settle();
                Assert.Equal("Title", pad.State);
                Assert.True(pad.Get<bool>("Press_Start"));
            }
        }

        [Fact]
        public void Start_on_the_second_pad_makes_it_primary_and_Back_at_press_start_exits()
        {
            using (Pad pad = new Pad(2))
            {
                // Start on the second pad, index 1, leaves the prompt for the menu and makes that
                // pad Primary_Pad.
                pad.To_Menu(1);
                Assert.False(pad.Get<bool>("Press_Start"));
                Assert.Equal(1, pad.Get<int>("Primary_Pad"));

                // Back from pad 1 returns to the prompt; Back at the prompt then asks MonoGame's
                // platform to exit, which shows in its _isExiting field.
                pad.Press(Pad.Back, 1);
                Assert.True(pad.Get<bool>("Press_Start"));
                pad.Press(Pad.Back);
                Assert.True(pad.Get<int>(pad.Get<object>(pad.Game, "Platform"), "_isExiting") > 0);
            }
        }

        [Fact]
        public void Menu_moves_and_wraps_over_five_items_and_Back_returns_to_press_start()
        {
            using (Pad pad = new Pad())
            {
                pad.To_Menu();
                // The selection starts at 0, so Up wraps to 4, the last of five items, and Down
                // wraps back to 0.
                pad.Press(Pad.Up);
                Assert.Equal(4, pad.Get<int>("Menu_Selection"));
                pad.Press(Pad.Down);
                Assert.Equal(0, pad.Get<int>("Menu_Selection"));

                // A full downward push of the left stick moves the selection the same way Down
                // does.
                pad.Stick(0, short.MaxValue);
                Assert.Equal(1, pad.Get<int>("Menu_Selection"));

                pad.Press(Pad.Back);
                Assert.True(pad.Get<bool>("Press_Start"));
            }
        }

        [Fact]
        public void Music_item_toggles_the_Music_category_and_its_label()
        {
            using (Pad pad = new Pad())
            {
                // Reads the first entry of the category's private _volume array, the level the
                // Music item sets.
                Func<float> volume = () => pad.Get<float[]>(pad.Get<AudioCategory>("Volume"), "_volume")[0];

                pad.To_Menu();
                // Two Downs reach item 2; music starts on, so the first A turns it off with volume
                // 0 and the second turns it back on at 1.
                pad.Press(Pad.Down);
                pad.Press(Pad.Down);
                pad.Press(Pad.A);
                Assert.False(pad.Get<bool>("Music_Is_On"));
                Assert.Equal(0f, volume());

                pad.Press(Pad.A);
                Assert.True(pad.Get<bool>("Music_Is_On"));
                Assert.Equal(1f, volume());
            }
        }

        [Fact]
        public void Prineza_drifts_clouds_and_plays_the_voice_cues_in_turn()
        {
            using (Pad pad = new Pad())
            {
                // Item 0 starts non-winter play with the prineza music and 25 clouds.
                To_Play(pad, 0);
                Assert.Equal("Play", pad.State);
                Assert.False(pad.Get<bool>("Winter"));
                Assert.Equal("prineza", pad.Get<Cue>("Music").Name);
                Assert.Equal(25, pad.Game.Cloud.Count);

                // Clouds move left each frame; a cloud pushed far past the left edge reappears
                // beyond 1280 on the next frame.
                cloud gone = pad.Game.Cloud[0];
                float x = gone.Position.X;
                pad.Frames(1);
                Assert.True(gone.Position.X < x);
                gone.Position.X = -1000;
                pad.Frames(1);
                Assert.True(gone.Position.X > 1280);
                // The list is expected to stay ordered by speed after a wrap, and flakes exist
                // even outside winter.
                Assert.Equal(pad.Game.Cloud.OrderBy(c => c.Speed), pad.Game.Cloud);
                Assert.True(pad.Game.Flake.Count > 0);

                // From 17, 120 frames play cue "17" and wrap the counter to 1, so 17 is the last
                // voice cue.
                pad.Set("Prineza_Cue", 17);
                pad.Frames(120);
                Assert.Equal("17", pad.Get<Cue>("VO").Name);
                Assert.Equal(1, pad.Get<int>("Prineza_Cue"));

                // Waits up to 20000 frames for the counter to leave 1; by then cue "1" is the one
                // playing.
                for (int i = 0; i < 20000 && pad.Get<int>("Prineza_Cue") == 1; i++) pad.Frames(1);
                Assert.Equal("1", pad.Get<Cue>("VO").Name);
            }
        }

        [Fact]
        public void Winter_themes_slide_and_wrap_and_A_turns_day_to_night()
        {
            using (Pad pad = new Pad())
            {
                // Item 1 starts winter play with the xmas music.
                To_Play(pad, 1);
                Assert.True(pad.Get<bool>("Winter"));
                Cue xmas = pad.Get<Cue>("Music");
                Assert.Equal("xmas", xmas.Name);

                // Themes run 0 to 16: Right from 0 wraps down to 16 and adds one Flip for the
                // slide, a left stick push steps up to 0, and Left steps on to 1.
                pad.Press(Pad.Right);
                Assert.Equal(16, pad.Get<int>("Theme"));
                Assert.Single(pad.Get<System.Collections.IList>("Flip"));
                pad.Stick(short.MinValue, 0);
                Assert.Equal(0, pad.Get<int>("Theme"));
                pad.Press(Pad.Left);
                Assert.Equal(1, pad.Get<int>("Theme"));

                // After 30 frames Fade_Counter is more than 25 below its max; A switches to night
                // and refills it to within 2 of the max, and 60 frames later Day_Night_Counter
                // reads 60.
                pad.Frames(30);
                Assert.True(pad.Get<float>("Fade_Counter") < pad.Get<float>("Fade_Counter_Max") - 25);
                pad.Press(Pad.A);
                Assert.False(pad.Get<bool>("Day"));
                Assert.True(pad.Get<float>("Fade_Counter") >= pad.Get<float>("Fade_Counter_Max") - 2);
                pad.Frames(60);
                Assert.Equal(60f, pad.Get<float>("Day_Night_Counter"));
                pad.Press(Pad.A);
                Assert.True(pad.Get<bool>("Day"));

                // Waits until the Music field holds a different Cue object, which must again be
                // xmas, so the track restarts instead of changing.
                for (int i = 0; i < 20000 && pad.Get<Cue>("Music") == xmas; i++) pad.Frames(1);
                Assert.Equal("xmas", pad.Get<Cue>("Music").Name);
                Assert.NotSame(xmas, pad.Get<Cue>("Music"));
            }
        }

        [Fact]
        public void Bright_Pixel_Studio_slides_wraps_zooms_and_leaves()
        {
            using (Pad pad = new Pad())
            {
                // Item 3 opens the carousel on image 26.
                To_Play(pad, 3);
                Assert.Equal("SDG", pad.State);
                sdg carousel = pad.Get<sdg>("SDG");
                Assert.Equal(26, carousel.Image);

                // Image is read after 20 extra frames so the slide can finish; Right adds one and
                // a left stick push takes one away.
                pad.Press(Pad.Right);
                pad.Frames(20);
                Assert.Equal(27, carousel.Image);
                pad.Stick(short.MinValue, 0);
                pad.Frames(20);
                Assert.Equal(26, carousel.Image);

                // Images run 0 to 52: Right from 52 wraps to 0 and Left from 0 wraps back to 52.
                carousel.Image = 52;
                pad.Press(Pad.Right);
                pad.Frames(20);
                Assert.Equal(0, carousel.Image);
                pad.Press(Pad.Left);
                pad.Frames(20);
                Assert.Equal(52, carousel.Image);

                // A zooms in and B zooms out, each given 30 frames for Zoom_Timer to reach
                // Zoom_Timer_Max or 0, and the screen stays SDG throughout.
                pad.Press(Pad.A);
                pad.Frames(30);
                Assert.True(carousel.Is_Zoomed);
                Assert.Equal(carousel.Zoom_Timer_Max, carousel.Zoom_Timer);
                pad.Press(Pad.B);
                pad.Frames(30);
                Assert.False(carousel.Is_Zoomed);
                Assert.Equal(0f, carousel.Zoom_Timer);
                Assert.Equal("SDG", pad.State);

                // When nothing is zoomed, B leaves the carousel for the title.
                pad.Press(Pad.B);
                pad.Settle();
                Assert.Equal("Title", pad.State);
            }
        }

        [Fact]
        public void Unlock_Full_Game_with_nobody_signed_in_explains_and_closes()
        {
            using (Pad pad = new Pad())
            {
                // Up from item 0 wraps to the last item; with nobody signed in, picking it opens a
                // Guide box for player 1, and A closes it and clears the game's error box.
                pad.To_Menu();
                pad.Press(Pad.Up);
                pad.Press(Pad.A);
                pad.Frames(1);
                Assert.True(Guide.IsVisible);
                Assert.Contains("MESSAGE FOR PLAYER 1", pad.Output);

                pad.Press(Pad.A);
                Assert.False(Guide.IsVisible);
                Assert.False(pad.Get<error>("Error").Show);

                // Down wraps to item 0 and starts play, where X also opens a Guide box that B
                // closes.
                pad.Press(Pad.Down);
                pad.Press(Pad.A);
                pad.Settle();
                pad.Press(Pad.X);
                pad.Frames(1);
                Assert.True(Guide.IsVisible);
                pad.Press(Pad.B);
                Assert.False(Guide.IsVisible);
            }
        }

        [Fact]
        public void Start_pauses_and_Start_or_B_resumes()
        {
            using (Pad pad = new Pad())
            {
                // Start pauses play and the music cue, and Pause_Counter keeps changing over three
                // paused frames.
                To_Play(pad, 0);
                pad.Press(Pad.Start);
                Assert.True(pad.Get<bool>("Pause"));
                Assert.True(pad.Get<Cue>("Music").IsPaused);
                int pulse = pad.Get<int>("Pause_Counter");
                pad.Frames(3);
                Assert.NotEqual(pulse, pad.Get<int>("Pause_Counter"));

                pad.Press(Pad.Start);
                Assert.False(pad.Get<bool>("Pause"));
                Assert.False(pad.Get<Cue>("Music").IsPaused);

                // B is the other way out of the pause; after Settle the game is still in Play and
                // unpaused.
                pad.Press(Pad.Start);
                pad.Press(Pad.B);
                pad.Settle();
                Assert.False(pad.Get<bool>("Pause"));
                Assert.Equal("Play", pad.State);
            }
        }

        [Fact]
        public void Back_asks_to_quit_B_leaves_and_a_lost_pad_is_told()
        {
            using (Pad pad = new Pad())
            {
                To_Play(pad, 0);
                // Back opens a quit warning that the console captures and sets Guide_Paused while
                // it shows; A keeps playing and leaves the game unpaused.
                pad.Press(Pad.Back);
                pad.Frames(1);
                Assert.Contains("WARNING | QUIT? | Keep Playing / Return To Title Screen", pad.Output);
                Assert.True(pad.Get<bool>("Guide_Paused"));
                pad.Press(Pad.A);
                pad.Settle();
                Assert.Equal("Play", pad.State);
                Assert.False(pad.Get<bool>("Pause"));

                // Down then A picks the second button and returns to the title.
                pad.Press(Pad.Back);
                pad.Frames(1);
                pad.Press(Pad.Down);
                pad.Press(Pad.A);
                pad.Settle();
                Assert.Equal("Title", pad.State);

                // From the title, A starts play again and B during play also returns to the title.
                pad.Press(Pad.A);
                pad.Settle();
                pad.Press(Pad.B);
                pad.Settle();
                Assert.Equal("Title", pad.State);

                // Unplugging the only pad during play shows a disconnect box within two frames;
                // after the pad is plugged back in, A closes it.
                pad.Press(Pad.A);
                pad.Settle();
                pad.Unplug();
                pad.Frames(2);
                Assert.Contains("GAMEPAD 1 DISCONNECTED", pad.Output);
                pad.Plug();
                pad.Frames(1);
                pad.Press(Pad.A);
                Assert.False(Guide.IsVisible);
            }
        }

        [Fact]
        public void Trial_picture_fades_in_and_buying_drops_Unlock_from_the_menu()
        {
            using (Pad pad = new Pad())
            {
                // In trial mode Trial_Counter reaches at least 10 after ten frames of play.
                To_Play(pad, 0);
                pad.Frames(10);
                Assert.True(pad.Get<float>("Trial_Counter") >= 10);

                // B returns to the title menu, and Down selects item 1 before trial mode is
                // switched off.
                pad.Press(Pad.B);
                pad.Settle();
                pad.Press(Pad.Down);
                try
                {
                    // Once the game is no longer a trial, Unlock leaves the menu: the selection
                    // resets to 0, and Up wraps to 3, so four items remain.
                    Guide.SimulateTrialMode = false;
                    pad.Frames(1);
                    Assert.Equal(0, pad.Get<int>("Menu_Selection"));
                    pad.Press(Pad.Up);
                    Assert.Equal(3, pad.Get<int>("Menu_Selection"));
                }
                finally
                {
                    // The flag is static on Guide, so it is restored even when an assertion fails,
                    // keeping later tests in trial mode.
                    Guide.SimulateTrialMode = true;
                }
            }
        }
    }
}
