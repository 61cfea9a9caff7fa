/*
 * Holds a name and two integer score values as public fields.
 */
using System.Xml.Serialization;

namespace MineTra
{
    public class score
    {
        public string Name;
        public int Score1;
        public int Score2;
        public score() {}
    }
}
