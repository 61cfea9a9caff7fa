using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace MineTra.Tests
{
    // The rules play rests on that no play test reaches at its edges.
    public class RuleTests
    {
        [Fact]
        public void MyMath_draws_reach_both_ends_and_stay_between_them()
        {
            HashSet<int> cues = new HashSet<int>();
            for (int i = 0; i < 5000; i++)
            {
                cues.Add(MyMath.GetRandomInteger(1, 17));
                Assert.InRange(MyMath.Lerp(.5f, 5), .5f, 5f);
            }

            // Enumerable.Range(1, 17) is 1 through 17, so all seventeen values, 17 included, must
            // have been drawn.
            Assert.Equal(Enumerable.Range(1, 17), cues.OrderBy(cue => cue));
        }
    }
}
