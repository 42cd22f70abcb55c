/*
 * Gameplay enums, implicitly numbered from zero in declaration order.
 */
namespace Assets.Scripts.GamePlay
{
    public enum GameplayType
    {
        Classic,
        Empty,
        Picture,
        Intruder,
        SemiFinale,
        Finale,
        Tournament
    }

    public enum GameplayMode
    {
        Quick,
        TV,
        /// <summary>
        /// Tournament is 2 here but 6 in GameplayType.
        /// </summary>
        Tournament
    }

    public enum Difficulty
    {
        Easy,
        Normal,
        Hard,
        Scud
    }

    public enum Language
    {
        English,
        French
    }
}
