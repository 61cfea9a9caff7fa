/*
 * Names the game's screens; tests compare these names as strings.
 */
namespace MineTra
{
    enum state
    {
        Load,
        Splash,
        Title,
        SDG,
        Highscores,
        Play
    }
}
