/*
 * Gives the loading and main scenes fixed integer indices, 0 and 1.
 */
namespace launchpadunity.Assets.Scripts.Settings
{
    public class Scenes
    {
        public const int LOADING_SCENE = 0;
        public const int MAIN_SCENE = 1;
    }
}
