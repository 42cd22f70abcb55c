/*
 * Holds the data of one quiz question, and converts a question type and difficulty pair to and
 * from a text key. QuestionDescriptor.ToString joins the two enum names with an underscore.
 * FromString reads such a key back by lowercasing each part and matching it against a fixed set of
 * words.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.GamePlay.Questions
{
    public class Question
    {
        public string expectedResult;
        public string id;
        public int round;
        public float averageTime;
        public string category;
        public string hint;
        public QuestionSegment[] segments;
        public GameplayType gameplayType;

        public override string ToString()
        {
            return id + " - " + expectedResult + " (" + round + ")  ";
        }
    }

    public struct QuestionDescriptor
    {
        public Difficulty difficulty;
        public GameplayType type;

        public override string ToString()
        {
            return type + "_" + difficulty;
        }

        /// <summary>
        /// Only the first two parts after splitting on '_' are used, and input without an
        /// underscore throws on index 1. A part that matches no word leaves its field at the enum
        /// default. For example, "Images_Bonus" gives Picture and Scud.
        /// </summary>
        public static QuestionDescriptor FromString(string value)
        {
            string firstPart = value.Split('_')[0].ToLowerInvariant();
            string secondPart = value.Split('_')[1].ToLowerInvariant();

            QuestionDescriptor descriptor = new QuestionDescriptor();

            if (firstPart == "classic")
                descriptor.type = GameplayType.Classic;

            if (firstPart == "empty")
                descriptor.type = GameplayType.Empty;

            if (firstPart == "images" || firstPart == "picture")
                descriptor.type = GameplayType.Picture;

            if (firstPart == "intruder")
                descriptor.type = GameplayType.Intruder;

            if (firstPart == "tournament")
                descriptor.type = GameplayType.Tournament;

            if (secondPart == "easy")
                descriptor.difficulty = Difficulty.Easy;

            if (secondPart == "normal")
                descriptor.difficulty = Difficulty.Normal;

            if (secondPart == "hard")
                descriptor.difficulty = Difficulty.Hard;

            if (secondPart == "scud" || secondPart == "bonus")
                descriptor.difficulty = Difficulty.Scud;

            return descriptor;
        }
    }
}
