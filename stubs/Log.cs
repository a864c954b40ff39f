// Stand-in for the card game engine, which cannot be had here: its log and the extension methods
// the project's code calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Handelabra
{
    public static class Log
    {
        public static void Debug(string message)
        {
            Console.WriteLine(message);
        }

        public static void Warning(string message)
        {
            Console.WriteLine("Warning: " + message);
        }
    }

    public static class Extensions
    {
        public static string TrimExtraSpaces(this string text)
        {
            return Regex.Replace(text.Trim(), " {2,}", " ");
        }

        public static string ToCommaList(this IEnumerable<string> items)
        {
            var list = items.ToList();
            if (list.Count < 3)
            {
                return string.Join(" and ", list);
            }
            return string.Join(", ", list.Take(list.Count - 1)) + ", and " + list.Last();
        }

        // Position of an item in a sequence, or null when it is not there.
        public static int? IndexOf<T>(this IEnumerable<T> items, T item)
        {
            int index = 0;
            foreach (T each in items)
            {
                if (Equals(each, item))
                {
                    return index;
                }
                index++;
            }
            return null;
        }
    }
}
