/*
 * Holds one message box's state: the player it is for, title, text, buttons and icon, flags for
 * showing and requesting it, and the pending asynchronous result.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace MineTra
{
    class error
    {
        public bool Show;
        public bool Requested;
        public bool No_Load;

        public PlayerIndex Player;

        public string Title;
        public string Text;
        public List<string> Buttons;
        public MessageBoxIcon Alert;

        public IAsyncResult Result;
    }
}
