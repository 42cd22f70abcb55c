/*
 * Turns a question's text into QuestionSegment pieces. The text is split on '|'. A leading '?'
 * marks a special segment whose type follows the gameplay type, and a trailing '#' marks a focused
 * one. Text starting with '!' carries an explicit order as '!digits!pieces', which Reorder
 * applies, and any other text has its segments shuffled.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.GamePlay;
using UnityEngine;
using System.Linq;
using Assets.Scripts.GamePlay.Questions;

public class WordCutter
{
	public static QuestionSegment[] Cut(string word, GameplayType gameplayType)
	{
	    List<string> result;
        if (word.StartsWith("!"))
	    {
	        result = CutPredefined(ExtractWord(word));
	    }
        else
	    {
	        result = CutPredefined(word);
	    }

	    var segments = GenerateSegments(result, gameplayType).ToList();
	    // For example, '!102!ab|cd|ef' gives the pieces ab, cd and ef and the order '102', so
	    // Reorder puts ab at 1, cd at 0 and ef at 2, giving cd, ab, ef.
	    if (word.StartsWith("!"))
	    {
	        Reorder(segments, ExtractOrder(word));
	    }
	    if (!word.StartsWith("!"))
	    {
	        segments.Shuffle();
	    }

	    return segments.ToArray();
	}

    private static void Reorder(List<QuestionSegment> result, string order)
    {
        var aux = new QuestionSegment[result.Count];
        // Each order character is a single digit, so at most ten positions can be named. Piece i
        // goes to index order[i], and any index no digit names stays null.
        for (int i = 0; i < order.Length; i++)
        {
            int pos = int.Parse(order[i].ToString());
            aux[pos] = result[i];
        }

        result.Clear();
        for (int i = 0; i < aux.Length; i++)
        {
            result.Add(aux[i]);
        }
    }

    private static string ExtractOrder(string word)
    {
        // With the leading '!' stripped, part 0 is the digit order and part 1 is the piece list.
        word = word.TrimStart('!');
        return word.Split('!')[0];
    }

    private static string ExtractWord(string word)
    {
        word = word.TrimStart('!');
        return word.Split('!')[1];
    }
    
    private static List<string> CutPredefined(string word)
    {
        return word.Split('|').ToList();
    }

    private static QuestionSegment[] GenerateSegments(List<string> cuts, GameplayType gameplayType)
    {
        var result = new List<QuestionSegment>();

        for (int i = 0; i < cuts.Count; i++)
        {
            QuestionSegment seg;
            if (cuts[i].StartsWith("?"))
            {
                seg = MakeSpecialSegment(cuts[i], i, gameplayType);
            }
            else
            {
                seg = MakeRegularSegment(cuts[i], i);
            }

            // '#' is checked on the raw piece, so '?ab#' becomes a special, focused segment with
            // value ab.
            if (cuts[i].EndsWith("#"))
            {
                seg.focused = true;
                seg.value = seg.value.TrimEnd('#');
            }
            else
            {
                seg.focused = false;
            }

            result.Add(seg);
        }

        return result.ToArray();
    }

    private static QuestionSegment MakeSpecialSegment(string cut, int order, GameplayType gameplayType)
    {
        var s = new QuestionSegment();
        // order records the piece's index before any reorder or shuffle.
        s.order = order;
        s.value = cut.TrimStart('?');
        // Gameplay types other than these four leave segmentType at its default.
        if (gameplayType == GameplayType.Classic)
            s.segmentType = QuestionSegmentType.Normal;
        if (gameplayType == GameplayType.Empty)
            s.segmentType = QuestionSegmentType.Empty;
        if (gameplayType == GameplayType.Intruder)
            s.segmentType = QuestionSegmentType.Intruder;
	    if (gameplayType == GameplayType.Picture)
            s.segmentType = QuestionSegmentType.Picture;

        return s;
    }

    private static QuestionSegment MakeRegularSegment(string cut, int order)
    {
        var s = new QuestionSegment()
        {
            order = order,
            value = cut
        };
        return s;
    }

    private static List<string> CutRandom(string word)
    {
        var min = 1;
        var max = 4;

        // Integer Random.Range excludes max, so pieces run from min to max-1 characters. Words
        // under 6 get 1 to 2, 6 to 8 get 1 to 3, 9 to 11 get 2 to 3, and longer words get exactly
        // 3.
        if (word.Length < 6)
            max = 3;
        else if (word.Length > 11)
            min = 3;
        else if (word.Length > 8)
            min = 2;

        var currentPos = 0;

        var targetPos = UnityEngine.Random.Range(min, max);
        var result = new List<string>();

        while (currentPos < word.Length && currentPos != targetPos)
        {
            // The last piece is clamped to the word's end: 'planet' cut at 2, then +3, then +2
            // gives pl, ane, t, and the loop stops once currentPos reaches the length.
            if (targetPos > word.Length) { targetPos = word.Length; }
            result.Add(word.Substring(currentPos, targetPos - currentPos));

            currentPos = targetPos;
            targetPos += UnityEngine.Random.Range(min, max);
        }

        // Range(0, Count-1) never picks the last piece unless there is only one, in which case
        // index 0 gets the '?' marker.
        var randomToken = UnityEngine.Random.Range(0, result.Count - 1);
        result[randomToken] = "?" + result[randomToken];

        return result;
    }
}
