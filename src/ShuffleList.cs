using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Small collection helpers used as extensions (and a few as plain static calls).
/// </summary>
public static class ShuffleList
{
    /// <summary>
    /// Runs the action on every item, in order.
    /// </summary>
    public static void Each<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (T item in items)
        {
            action(item);
        }
    }

    /// <summary>
    /// Shuffles the list in place (Fisher-Yates, with UnityEngine.Random, so a seeded engine
    /// random gives the same order).
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T swap = list[i];
            list[i] = list[j];
            list[j] = swap;
        }
    }

    /// <summary>
    /// Sum of the selected int of every item; 0 for no items.
    /// </summary>
    public static int SumAll<T>(this IEnumerable<T> items, Func<T, int> selector)
    {
        int sum = 0;
        foreach (T item in items)
        {
            sum += selector(item);
        }
        return sum;
    }

    /// <summary>
    /// Sum of the selected float of every item; 0 for no items.
    /// </summary>
    public static float SumAll<T>(this IEnumerable<T> items, Func<T, float> selector)
    {
        float sum = 0f;
        foreach (T item in items)
        {
            sum += selector(item);
        }
        return sum;
    }

    /// <summary>
    /// The items as one line of text for logs, e.g. "[a, b, c]".
    /// </summary>
    public static string ToStringArray<T>(this IEnumerable<T> items)
    {
        StringBuilder result = new StringBuilder("[");
        bool first = true;
        foreach (T item in items)
        {
            if (!first)
            {
                result.Append(", ");
            }
            result.Append(item == null ? "null" : item.ToString());
            first = false;
        }
        return result.Append("]").ToString();
    }
}
