// The full-text index of the PBX users (swApp.index), whose namespace SwUser imports: the PBX search's full-text
// index queries it a page at a time (VlvCursor).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using pelvovo.pbx;
using pelvovo.util;

namespace pelvovo.idx
{
    /// <summary>
    /// A page of a full-text query: the terms, the page size, the first and last entry shown and the number of hits.
    /// </summary>
    public class VlvCursor
    {
        internal readonly string[] terms;
        internal readonly int count;

        public int cursorHead;
        public int cursorLast;
        public int entriesTotal;

        public VlvCursor(string[] terms, int count)
        {
            this.terms = terms;
            this.count = count;
        }

        public bool HasMore()
        {
            return cursorLast + 1 < entriesTotal;
        }

        public bool HasPrevious()
        {
            return cursorHead > 0;
        }

        public void PageDown()
        {
            if (HasMore()) cursorHead = cursorLast + 1;
        }

        public void PageUp()
        {
            cursorHead = Math.Max(0, cursorHead - count);
        }
    }

    /// <summary>
    /// The PBX users as the wrapper reports them, by the words of their names, numbers, location and groups.
    /// A term finds the words it begins; a term that ends with the equality terminator (ft-term-eq-char) only the
    /// word it equals. Case, and with ft-rem-diacritics the diacritics, do not count.
    /// </summary>
    public class SwUserIndex
    {
        private static readonly char[] separators = { ' ', ',', ';', '\t' };

        private readonly Dictionary<string, IUser> users = new Dictionary<string, IUser>();
        private readonly Dictionary<string, string[]> words = new Dictionary<string, string[]>();
        private bool removeDiacritics;
        private char terminator;

        public char configuredEqualityTerminator
        {
            get { return terminator; }
        }

        public void Configure(bool removeDiacritics, char equalityTerminator)
        {
            this.removeDiacritics = removeDiacritics;
            this.terminator = equalityTerminator;
            foreach (IUser user in users.Values.ToList()) AddOrUpdate(user);
        }

        public void AddOrUpdate(IUser user)
        {
            if (user == null || user.guid == null) return;

            List<string> userWords = new List<string>();
            foreach (string text in new[] { user.name, user.disp, user.h323, user.e164, user.loc })
            {
                AddWords(userWords, text);
            }
            if (user.groups != null)
            {
                foreach (IGroup group in user.groups) AddWords(userWords, group.name);
            }
            users[user.guid] = user;
            words[user.guid] = userWords.Distinct().ToArray();
        }

        public void Remove(IUser user)
        {
            if (user == null || user.guid == null) return;
            users.Remove(user.guid);
            words.Remove(user.guid);
        }

        private void AddWords(List<string> userWords, string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            foreach (string word in text.Split(separators, StringSplitOptions.RemoveEmptyEntries))
            {
                userWords.Add(Normalize(word));
            }
        }

        private string Normalize(string text)
        {
            text = text.ToLowerInvariant();
            if (!removeDiacritics) return text;

            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) sb.Append(c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        // the input as it is dialled or shown: without the equality terminators
        public string TrimEqualityTerminator(string input)
        {
            if (input == null || terminator == '\0') return input;
            return input.Replace(terminator.ToString(), "");
        }

        /// <summary>
        /// The users that all terms find, sorted by name, a page of count from the cursor's head; null where none.
        /// New terms start a new cursor; terms null query the cursor's terms again (paging).
        /// </summary>
        public object[] FtIndexQueryVlv(char equalityTerminator, string[] terms, int count, ref VlvCursor cursor)
        {
            if (terms != null) cursor = new VlvCursor(terms, count);
            if (cursor == null) return null;

            List<KeyValuePair<string, bool>> query = new List<KeyValuePair<string, bool>>();
            foreach (string term in cursor.terms)
            {
                if (string.IsNullOrEmpty(term)) continue;
                bool exact = equalityTerminator != '\0' && term.EndsWith(equalityTerminator.ToString());
                string t = Normalize(exact ? term.TrimEnd(equalityTerminator) : term);
                if (t.Length > 0) query.Add(new KeyValuePair<string, bool>(t, exact));
            }
            if (query.Count == 0) return null;

            List<IUser> hits = users.Values
                .Where(u => query.All(q => words[u.guid].Any(w => q.Value ? w == q.Key : w.StartsWith(q.Key, StringComparison.Ordinal))))
                .OrderBy(u => u.name, StringComparer.CurrentCultureIgnoreCase).ThenBy(u => u.guid, StringComparer.Ordinal)
                .ToList();

            cursor.entriesTotal = hits.Count;
            if (hits.Count == 0) return null;
            if (cursor.cursorHead >= hits.Count) cursor.cursorHead = Math.Max(0, hits.Count - cursor.count);

            object[] page = hits.Skip(cursor.cursorHead).Take(cursor.count).Cast<object>().ToArray();
            cursor.cursorLast = cursor.cursorHead + page.Length - 1;
            return page;
        }

        public string GetStats()
        {
            string stats = string.Format("ft-index: users={0} words={1}", users.Count, words.Values.Sum(w => w.Length));
            if (Tracer.traceToBuf) Tracer.WriteLine("{0}", stats);
            return stats;
        }
    }
}
