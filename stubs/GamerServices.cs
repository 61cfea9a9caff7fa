// Stand-in for Microsoft.Xna.Framework.GamerServices (Xbox LIVE: sign-in, the Marketplace and the
// Guide's overlay), which MonoGame does not have. No gamer is ever signed in; sign-in and the
// Marketplace only say on the console that they are not here; the game stays a trial unless a
// test's own call sets SimulateTrialMode to false. A message box or keyboard is written to the
// console and answered with its player's gamepad: D-pad up/down moves the focus, A answers, B cancels.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// GamerServicesComponent.Update calls Guide.Update every frame; only that polling moves the
    /// focus and completes the task a Begin method returned, so no box closes without the
    /// component.
    /// </summary>
    public enum MessageBoxIcon { Warning, Alert }

    public enum NotificationPosition { BottomCenter }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; }
    }

    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public string Gamertag { get; }
    }

    public class SignedInGamer : Gamer
    {
        public bool IsSignedInToLive { get; }
        public bool IsGuest { get; }
        public GamerPrivileges Privileges { get; }
    }

    public class SignedInGamerCollection
    {
        // Nobody can sign in here.
        public SignedInGamer this[PlayerIndex player] { get { return null; } }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }

        public override void Update(GameTime gameTime)
        {
            Guide.Update();
            base.Update(gameTime);
        }
    }

    public static class Guide
    {
        static TaskCompletionSource<object> Box;
        static AsyncCallback Box_Callback;
        static PlayerIndex Box_Player;
        static GamePadState Box_Pad;
        static int Box_Buttons;
        static int Box_Focus;
        static string Box_Default;

        /// <summary>
        /// Starts true here, unlike XNA, where SimulateTrialMode starts false and the game runs as
        /// a full version.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;
        public static bool IsTrialMode { get { return SimulateTrialMode; } }
        public static bool IsVisible { get { return Box != null; } }
        public static NotificationPosition NotificationPosition { get; set; }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Console.WriteLine("Guide: sign-in is not here (no Xbox LIVE)");
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Guide: the Marketplace is not here (no Xbox LIVE) for " + player);
        }

        /// <summary>
        /// Takes any number of buttons, unlike XNA, which rejects a list with none or more than
        /// three; with none, A answers null just as B does.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            List<string> list = new List<string>(buttons);
            Console.WriteLine("Guide: message box for " + player + ": " + title + " | " + text + " | " + string.Join(" / ", list));
            return Open(player, list.Count, focusButton, null, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((Task<object>)result).Result;
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            Console.WriteLine("Guide: keyboard for " + player + ": " + title + " | " + description + " | " + defaultText);
            return Open(player, 0, 0, defaultText, callback, state);
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return (string)((Task<object>)result).Result;
        }

        static IAsyncResult Open(PlayerIndex player, int buttons, int focus, string defaultText, AsyncCallback callback, object state)
        {
            // XNA throws GuideAlreadyVisibleException here; this stub throws
            // InvalidOperationException instead.
            if (Box != null) throw new InvalidOperationException("The Guide is already visible.");

            Box = new TaskCompletionSource<object>(state);
            Box_Callback = callback;
            Box_Player = player;
            Box_Pad = GamePad.GetState(player);
            Box_Buttons = buttons;
            Box_Focus = focus;
            Box_Default = defaultText;

            return Box.Task;
        }

        internal static void Update()
        {
            if (Box == null) return;

            GamePadState old = Box_Pad;
            Box_Pad = GamePad.GetState(Box_Player);

            if (Box_Pad.DPad.Down == ButtonState.Pressed && old.DPad.Down == ButtonState.Released && Box_Focus < Box_Buttons - 1) Box_Focus++;
            if (Box_Pad.DPad.Up == ButtonState.Pressed && old.DPad.Up == ButtonState.Released && Box_Focus > 0) Box_Focus--;

            if (Box_Pad.Buttons.A == ButtonState.Pressed && old.Buttons.A == ButtonState.Released)
                Close(Box_Buttons > 0 ? Box_Focus : Box_Default);
            else if (Box_Pad.Buttons.B == ButtonState.Pressed && old.Buttons.B == ButtonState.Released)
                Close(null);
        }

        static void Close(object answer)
        {
            TaskCompletionSource<object> box = Box;
            Box = null;

            Console.WriteLine("Guide: closed with " + (answer ?? "no answer"));

            box.SetResult(answer);
            if (Box_Callback != null) Box_Callback(box.Task);
        }
    }
}
