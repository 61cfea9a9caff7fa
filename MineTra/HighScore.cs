/*
 * Holds one high-score table's state: ten-slot arrays for display text, scale and scores, three
 * flags, and the handle of a pending asynchronous operation.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using System.Xml.Serialization;

namespace MineTra
{
    class highscore
    {
        public bool Active;
        public bool New;
        public bool Entered;

        public string[] Display = new string[10];
        public float[] Scale = new float[10];
        public score[] Score = new score[10];

        /// <summary>
        /// Stays null until an asynchronous call's result is assigned.
        /// </summary>
        public IAsyncResult Keyboard_Result;

        public highscore(bool active)
        {
            Active = active;
        }
    }
}
