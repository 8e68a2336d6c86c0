/*
 * Counts the distinct Paragraph values among the words, e.g. paragraphs 1, 1, 2, 5 give 3; an
 * empty list gives 0.
 */
using BridaVan.Quarivan.Reading.Models;
using System.Collections.Generic;
using System.Linq;

namespace BridaVan.Quarivan.Reading.ExtensionMethods
{
    public static class WordsExtensionMethods
    {
        public static int NumberOfParagraphs(this List<Word> words)
        {
            var paragraphs = new List<int>();

            foreach (var word in words)
            {
                if (!paragraphs.Any(x => x == word.Paragraph))
                    paragraphs.Add(word.Paragraph);
            }

            return paragraphs.Count;
        }
    }
}
