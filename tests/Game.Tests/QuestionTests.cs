/*
 * Checks that QuestionDescriptor.FromString turns pack names into a type and a difficulty, even
 * where the words differ from the enum names, such as Images for Picture or bonus for Scud.
 */
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Questions;
using Xunit;

namespace Game.Tests
{
    public class QuestionTests
    {
        [Theory]
        [InlineData("Classic_Easy", GameplayType.Classic, Difficulty.Easy)]
        [InlineData("Images_Hard", GameplayType.Picture, Difficulty.Hard)]
        [InlineData("tournament_bonus", GameplayType.Tournament, Difficulty.Scud)]
        [InlineData("Intruder_Normal", GameplayType.Intruder, Difficulty.Normal)]
        public void PackNamesReadAsTypeAndDifficulty(string name, GameplayType type, Difficulty difficulty)
        {
            QuestionDescriptor d = QuestionDescriptor.FromString(name);
            Assert.Equal(type, d.type);
            Assert.Equal(difficulty, d.difficulty);
            // ToString writes the enum names, so "Images_Hard" comes back as "Picture_Hard", not
            // as the pack name.
            Assert.Equal(type + "_" + difficulty, d.ToString());
        }
    }
}
