/*
 * Extension helpers for book positions, for a map of int keys to int lists, and for plain strings.
 * A position's note passes through HtmlToPlainText and then Truncate to give a short preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FenvaRen.DA.Common;
using FenvaRen.Core.MainCommon.API.Objects;
using System.Net;

namespace FenvaRen.DA.Helpers
{
    public static class PositionExtentions
    {
        public static string GetBookPositionBreadcrumbs(this position position)
        {
            // Joins chapter, section and both subsections with " >> ", skipping only nulls; for
            // chapter "1", section null and subSection1 "a", the result is "1 >> a".
            var ret = position.chapter;

            if (position.section != null)
            {
                ret += " >> " + position.section;
            }

            if (position.subSection1 != null)
            {
                ret += " >> " + position.subSection1;
            }

            if (position.subSection2 != null)
            {
                ret += " >> " + position.subSection2;
            }
            return ret;
        }

        public static string NoteTextAsPlainText(this position position)
        {
            if (position.note != null)
            {
                return position.note.HtmlToPlainText().Truncate();
            }
            return string.Empty;

        }

        public static string ColorOrDefault(this position position)
        {
            var color = "blank";
            int result;
            // The color must be an integer; it is cast to NoteIconColor and lowercased, while an
            // empty or non-numeric value gives "blank". A number with no matching enum member
            // prints as its digits.
            if (!string.IsNullOrEmpty(position.color) && Int32.TryParse(position.color, out result))
            {
                color = ((NoteIconColor)result).ToString().ToLower();
            }
            return color;
        }

    }

    public static class DictionaryIntListofIntsExntensions
    {
        public static bool ContainsValueForKey(this Dictionary<int, List<int >> dictonary, int key, int value)
        {
            // SingleOrDefault scans every pair; keys are unique, so it never finds two, and a
            // missing key yields a default pair whose Value is null.
            var listValues = dictonary.Where(k => k.Key == key).SingleOrDefault();
            return listValues.Value != null && listValues.Value.Contains(value);
        }

        public static void AddValueForKey(this Dictionary<int, List<int>> dictonary, int key, int value)
        {
            var listValues = dictonary.Where(k => k.Key == key).SingleOrDefault();
            if (listValues.Value != null)
            {
                // Duplicates are allowed, so adding the same value twice stores it twice.
                listValues.Value.Add(value);
            }
            else
            {
                dictonary.Add(key, new List<int>() { value });
            }
        }

        public static void RemoveValueForKey(this Dictionary<int, List<int>> dictonary, int key, int value)
        {
            var listValues = dictonary.Where(k => k.Key == key).SingleOrDefault();
            if (listValues.Value != null)
            {
                // Only the first occurrence is removed; the key is dropped once its list is empty,
                // so no empty list stays behind.
                listValues.Value.Remove(value);
                if (listValues.Value.Count == 0)
                {
                    dictonary.Remove(key);
                }
            }
        }

        public static void RemoveValueForKeys(this Dictionary<int, List<int>> dictonary, List<int> keys, int value)
        {
            foreach (var key in keys)
            {
                RemoveValueForKey(dictonary, key, value);
            }
        }
    }

    public static class StringExtenstions
    {
        public static string Truncate(this string str, int maxLength= 100)
        {
            string truncateAppend = "";
            // Longer strings are cut to maxLength and get " ..." appended: 120 characters give 100
            // plus the suffix, 104 in all, and exactly 100 stay unchanged.
            if (str.Length > maxLength)
            {
                truncateAppend = " ...";
            }
            
            return str.Substring(0, Math.Min(str.Length, maxLength)) + truncateAppend;

            
        }

        public static string HtmlToPlainText(this string html)
        {
            var breaks = new Regex(@"<(br|BR)\s{0,1}\/{0,1}>", RegexOptions.Multiline);
            var tags = new Regex(@"<[^>]*(>|$)", RegexOptions.Multiline);
            var newlines = new Regex(@"(>|$)(\W|\n|\r)+<", RegexOptions.Multiline);

            var str = html;
            if (str != null)
            {
                // Order matters here. First, runs of non-word characters between a tag end and the
                // next tag collapse, so "<p>a</p>\n<p>b</p>" becomes "<p>a</p><p>b</p>". Then
                // breaks become newlines, and then the remaining tags are removed, including an
                // unclosed one up to the line end, giving "ab".
                str = newlines.Replace(str, "><");
                str = breaks.Replace(str, Environment.NewLine);
                str = tags.Replace(str, string.Empty);
                // Decoded only once the tags are gone, so an encoded "<" stays text.
                str = WebUtility.HtmlDecode(str);

                return str;
            }
            return string.Empty;
        }

        public static string RemoveUrlFragment(this string str)
        {
            // Keeps the text before the first "#", so "page.html#s2" gives "page.html"; text
            // without a "#" is returned unchanged.
            if (!str.Contains("#")) return str;
            return str.Substring(0, str.IndexOf("#", StringComparison.Ordinal));
        }

        public static string FirstLetterOfEachWordToUpper(this string str)
        {
            // Uppercases the first character and any word character after whitespace and leaves
            // the rest, so "hello world" gives "Hello World".
            return Regex.Replace(str, @"(^\w)|(\s\w)",
                m => m.Value.ToUpper());
        }
    }
}
