using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MineTra.Tests
{
    // One Game1 as Program starts it, stepped frame by frame, with SDL virtual game controllers
    // attached through the libSDL2 that MonoGame loaded; console lines are kept for the Guide's boxes.
    sealed unsafe class Pad : IDisposable
    {
        /// <summary>
        /// SDL game controller button numbers; the virtual pads are game controllers, so these
        /// reach the game's buttons.
        /// </summary>
        public const int A = 0, B = 1, X = 2, Back = 4, Start = 6, Up = 11, Down = 12, Left = 13, Right = 14;

        /// <summary>
        /// Every game made stays referenced here, so none is finalized and tears down the shared
        /// sound system.
        /// </summary>
        static readonly List<Game1> Games = new List<Game1>();

        public readonly Game1 Game = new Game1();
        readonly List<IntPtr> Pads = new List<IntPtr>();
        readonly StringWriter Console_Out = new StringWriter();
        readonly TextWriter Old_Out = Console.Out;

        static IntPtr Sdl(string name)
        {
            // MonoGame's own libSDL2 handle, so these calls reach the SDL instance whose joysticks
            // the game polls.
            IntPtr library = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
            return NativeLibrary.GetExport(library, name);
        }

        public Pad(int pads = 1)
        {
            Console.SetOut(Console_Out);
            // Without a fixed step, each RunOneFrame updates once instead of waiting for the
            // target frame time.
            Game.IsFixedTimeStep = false;

            for (int i = 0; i < pads; i++) Plug();
        }

        public void Plug()
        {
            // Type 1 is a game controller, with 6 axes, 15 buttons and no hats.
            int index = ((delegate* unmanaged<int, int, int, int, int>)Sdl("SDL_JoystickAttachVirtual"))(1, 6, 15, 0);
            Pads.Add(((delegate* unmanaged<int, IntPtr>)Sdl("SDL_JoystickOpen"))(index));
        }

        // Detaches the first pad still attached.
        public void Unplug()
        {
            int id = ((delegate* unmanaged<IntPtr, int>)Sdl("SDL_JoystickInstanceID"))(Pads[0]);
            // Device indexes shift as pads come and go, so the index is looked up from the
            // instance ID.
            int index = 0;
            while (((delegate* unmanaged<int, int>)Sdl("SDL_JoystickGetDeviceInstanceID"))(index) != id) index++;

            ((delegate* unmanaged<IntPtr, void>)Sdl("SDL_JoystickClose"))(Pads[0]);
            ((delegate* unmanaged<int, int>)Sdl("SDL_JoystickDetachVirtual"))(index);
            Pads.RemoveAt(0);
        }

        public string Output { get { return Console_Out.ToString(); } }

        // Each frame as Game.Run() makes it: MonoGame's SDL event loop, then one update and draw.
        public void Frames(int count)
        {
            object platform = Get<object>(Game, "Platform");
            for (int i = 0; i < count; i++)
            {
                // Pumps SDL events, pad attach and detach among them, before the frame runs.
                platform.GetType().GetMethod("SdlRunLoop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(platform, null);
                Game.RunOneFrame();
            }
        }

        public void Hold(int button, bool down, int pad = 0)
        {
            ((delegate* unmanaged<IntPtr, int, byte, int>)Sdl("SDL_JoystickSetVirtualButton"))(Pads[pad], button, (byte)(down ? 1 : 0));
        }

        // Moves the left stick for one frame (SDL's Y grows downwards) and lets it go.
        public void Stick(short x, short y)
        {
            ((delegate* unmanaged<IntPtr, int, short, int>)Sdl("SDL_JoystickSetVirtualAxis"))(Pads[0], 0, x);
            ((delegate* unmanaged<IntPtr, int, short, int>)Sdl("SDL_JoystickSetVirtualAxis"))(Pads[0], 1, y);
            Frames(1);
            ((delegate* unmanaged<IntPtr, int, short, int>)Sdl("SDL_JoystickSetVirtualAxis"))(Pads[0], 0, 0);
            ((delegate* unmanaged<IntPtr, int, short, int>)Sdl("SDL_JoystickSetVirtualAxis"))(Pads[0], 1, 0);
            // The centered frame lets the game see the stick let go.
            Frames(1);
        }

        // Presses a button for one frame, releases it, and lets the game see the release.
        public void Press(int button, int pad = 0)
        {
            Hold(button, true, pad);
            Frames(1);
            Hold(button, false, pad);
            Frames(1);
        }

        public T Get<T>(string field)
        {
            return Get<T>(Game, field);
        }

        public T Get<T>(object owner, string field)
        {
            // Private fields of base classes are only found on their own type, so the search
            // climbs.
            for (Type type = owner.GetType(); ; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (info != null) return (T)info.GetValue(owner);
            }
        }

        public void Set(string field, object value)
        {
            typeof(Game1).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Game, value);
        }

        public string State { get { return Get<object>("State").ToString(); } }

        // Frames until the fade between screens is over.
        public void Settle()
        {
            Frames(1);
            // At most 100 frames, so a fade that never ends cannot hang a test.
            for (int i = 0; i < 100 && (Get<int>("Fade") > 0 || Get<int>("Fade_Target") > 0); i++) Frames(1);
        }

        // From the start to the title's menu, as a player gets there.
        public void To_Menu(int pad = 0)
        {
            for (int i = 0; i < 600 && State != "Title"; i++) Frames(1);
            Settle();
            Press(Start, pad);
        }

        // MonoGame's sound system lives once a process, so the game is left undisposed (and kept
        // from the finalizers): its pictures are unloaded and its pads detached.
        public void Dispose()
        {
            Games.Add(Game);
            while (Pads.Count > 0) Unplug();
            // One frame lets the game see its pads gone.
            Frames(1);
            Game.Content.Unload();
            Console.SetOut(Old_Out);
        }
    }
}
