/*
 * Question segments are structs, copied on assignment, holding order, kind, string value and focus
 * flag.
 */
namespace Assets.Scripts.GamePlay.Questions
{
    public enum QuestionSegmentType
    {
        Normal,
        Intruder,
        Empty,
        Picture
    }

    public struct QuestionSegment
    {
        public int order;
        public QuestionSegmentType segmentType;
        public string value;
        public bool focused;
    }
}
