/*
 * Maps US keyboard positions to the characters they type in a Bulgarian or English Windows layout,
 * and gives ranked word completions, next-word suggestions and typo corrections from a gzipped
 * word list embedded in the assembly. Learned word counts and word-pair counts are kept per
 * language and written to tab-separated files. Predictor keeps one lazily loaded Dict per language
 * in a shared map guarded by one lock, which every public entry point takes. Learn updates the
 * counts and marks the Dict dirty, Save writes dirty ones back, and Forget wipes them. A focusless
 * button class and a password-field check via UI Automation complete the file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;

/// <summary>
/// Layout handles are looked up on first use and cached in unsynchronised static fields.
/// </summary>
internal static class KeyLayouts {
    [DllImport("user32.dll")] private static extern int GetKeyboardLayoutList(int n, IntPtr[] list);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern IntPtr LoadKeyboardLayout(string id, uint flags);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int ToUnicodeEx(uint vk, uint scan, byte[] state, StringBuilder buf, int n, uint flags, IntPtr hkl);
    [DllImport("user32.dll")] private static extern uint MapVirtualKeyEx(uint code, uint mapType, IntPtr hkl);
    [DllImport("user32.dll")] private static extern short VkKeyScanEx(char ch, IntPtr hkl);
    [DllImport("user32.dll")] public static extern short GetKeyState(int vk);

    /// <summary>
    /// Zero means not found yet, so a lookup that failed is tried again on the next access.
    /// </summary>
    private static IntPtr bg = IntPtr.Zero, en = IntPtr.Zero;

    private static IntPtr Find(int lang, string fallbackId) {
        try {
            // Only the first 32 installed layouts are examined.
            IntPtr[] a = new IntPtr[32];
            int c = GetKeyboardLayoutList(32, a);
            // First pass wants the exact language in the low word of the handle, such as 0x0402;
            // the second pass accepts any layout whose low 10 bits match, so 0x0402 & 0x3FF =
            // 0x002 also matches a variant of the same language. Only then is the layout loaded by
            // its identifier string.
            for (int i = 0; i < c; i++) if (((long)a[i] & 0x3FF) == (lang & 0x3FF) && ((long)a[i] & 0xFFFF) == lang) return a[i];
            for (int i = 0; i < c; i++) if (((long)a[i] & 0x3FF) == (lang & 0x3FF)) return a[i];
            return LoadKeyboardLayout(fallbackId, 0x80);
        } catch { return IntPtr.Zero; }
    }
    public static IntPtr Bg { get { if (bg == IntPtr.Zero) bg = Find(0x0402, "00000402"); return bg; } }
    public static IntPtr En { get { if (en == IntPtr.Zero) en = Find(0x0409, "00000409"); return en; } }
    /// <summary>
    /// The low bit of GetKeyState is the toggle state, so this is true while Caps Lock is on.
    /// </summary>
    public static bool CapsOn { get { return (GetKeyState(VK.CAPITAL) & 1) != 0; } }

    // The character a key produces in a given layout, modifier and caps state. Null when
    // it produces none or only a control character.
    public static string CharFor(ushort usVk, bool shift, bool caps, IntPtr hkl) {
        if (hkl == IntPtr.Zero) return null;
        byte[] st = new byte[256];
        // The high bit 0x80 marks a key as held; both the generic and the left shift entries are
        // set.
        if (shift) { st[0x10] = 0x80; st[VK.LSHIFT] = 0x80; }
        // For a toggle key the low bit means "on", not "held".
        if (caps) st[VK.CAPITAL] = 0x01;
        StringBuilder sb = new StringBuilder(8);
        // Map type 0 turns the US virtual key into a scan code; zero means the US layout has no
        // such key.
        uint scan = MapVirtualKeyEx(usVk, 0, En);
        if (scan == 0) return null;
        // Map type 1 turns that scan code back into a virtual key in the target layout.
        // ToUnicodeEx then takes the key first and the scan code second.
        uint vk = MapVirtualKeyEx(scan, 1, hkl);
        if (vk == 0) return null;
        int n = ToUnicodeEx(vk, scan, st, sb, 8, 0x4, hkl);
        // A negative result is a dead key; its character is still taken from the buffer as a
        // single char.
        if (n < 0) n = 1;
        if (n <= 0 || sb.Length == 0) return null;
        // Clamped so a count larger than the text written cannot overrun the builder.
        string s = sb.ToString(0, Math.Min(n, sb.Length));
        if (s.Length == 1 && char.IsControl(s[0])) return null;
        return s;
    }

    // The unshifted character a US key (VK) types
    public static char UsChar(ushort vk) {
        // Map type 2 yields the character in the low word; masking drops the high bit that marks a
        // dead key. Any exception gives char 0.
        try { return (char)(MapVirtualKeyEx(vk, 2, En) & 0xFFFF); } catch { return (char)0; }
    }
    // Reverse: the US key (VK) that types a given character
    public static bool VkFor(char c, out ushort vk, out int shift) {
        vk = 0; shift = 0;
        // VkKeyScanEx returns -1 when no key types the character. Otherwise the low byte is the
        // key and bit 0x0100 of the high byte is Shift; the Ctrl and Alt bits are ignored.
        short r = VkKeyScanEx(c, En);
        if (r == -1) return false;
        vk = (ushort)(r & 0xFF);
        shift = (r & 0x0100) != 0 ? 1 : 0;
        return true;
    }
}

// Dictionary-backed word completion and next-word suggestion, learned on disk.
internal static class Predictor {
    /// <summary>
    /// Words holds the list in resource order, and Rank maps each word to its index there. Display
    /// keeps a word's original casing only where it differs from lower case. User counts learned
    /// uses, and Next maps a previous word to the words seen after it with their counts.
    /// </summary>
    private class Dict {
        public bool Dirty;
        public string[] Words = new string[0];                        // in rank order
        public Dictionary<string, int> Rank = new Dictionary<string, int>(StringComparer.Ordinal);
        public Dictionary<string, string> Display = new Dictionary<string, string>(StringComparer.Ordinal);
        public Dictionary<string, int> User = new Dictionary<string, int>(StringComparer.Ordinal);
        public Dictionary<string, Dictionary<string, int>> Next =
            new Dictionary<string, Dictionary<string, int>>(StringComparer.Ordinal);
    }

    /// <summary>
    /// Get takes no lock itself, so every caller holds this lock while reading or changing dicts.
    /// </summary>
    private static readonly object sync = new object();
    private static readonly Dictionary<string, Dict> dicts = new Dictionary<string, Dict>();
    private const int NewWordMin = 3;     // typed words need this many uses before being suggested
    private const int MaxUser = 20000;
    private const int MaxNext = 20000;

    /// <summary>
    /// Anything other than exactly "en", null included, is treated as "bg", so dicts has at most
    /// two entries.
    /// </summary>
    private static string Norm(string lang) { return "en".Equals(lang) ? "en" : "bg"; }
    private static string UserFile(string lang) { return Path.Combine(App.DataDir, "learned_" + lang + ".txt"); }
    private static string NextFile(string lang) { return Path.Combine(App.DataDir, "next_" + lang + ".txt"); }

    /// <summary>
    /// A failure while reading the resource or the learned files is swallowed, and the partly
    /// filled Dict is still cached, so it is not reloaded.
    /// </summary>
    private static Dict Get(string lang) {
        lang = Norm(lang);
        Dict d;
        if (dicts.TryGetValue(lang, out d)) return d;
        d = new Dict();
        try {
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("words_" + lang + ".gz");
            if (s != null) {
                using (StreamReader r = new StreamReader(new System.IO.Compression.GZipStream(s, System.IO.Compression.CompressionMode.Decompress), Encoding.UTF8)) {
                    List<string> l = new List<string>();
                    string line;
                    while ((line = r.ReadLine()) != null) {
                        line = line.Trim();
                        if (line.Length == 0) continue;
                        string low = line.ToLowerInvariant();
                        // Lines that differ only in case keep the first, better rank; a later
                        // "sofia" after "Sofia" is skipped.
                        if (d.Rank.ContainsKey(low)) continue;
                        if (low != line) d.Display[low] = line;
                        d.Rank[low] = l.Count;
                        l.Add(low);
                    }
                    d.Words = l.ToArray();
                }
            }
        } catch { }
        try {
            if (File.Exists(UserFile(lang)))
                foreach (string l in File.ReadAllLines(UserFile(lang), Encoding.UTF8)) {
                    string[] kv = l.Split('\t');
                    int n;
                    // Lines are word, tab, count. Malformed lines and counts of zero or less are
                    // skipped, and a repeated word keeps its last count.
                    if (kv.Length == 2 && kv[0].Length > 0 && int.TryParse(kv[1], out n) && n > 0) d.User[kv[0]] = n;
                }
            if (File.Exists(NextFile(lang)))
                foreach (string l in File.ReadAllLines(NextFile(lang), Encoding.UTF8)) {
                    string[] kv = l.Split('\t');
                    int n;
                    // Lines are previous word, tab, word, tab, count, with the same checks as
                    // above.
                    if (kv.Length == 3 && kv[0].Length > 0 && kv[1].Length > 0 && int.TryParse(kv[2], out n) && n > 0) {
                        Dictionary<string, int> inner;
                        if (!d.Next.TryGetValue(kv[0], out inner)) { inner = new Dictionary<string, int>(StringComparer.Ordinal); d.Next[kv[0]] = inner; }
                        inner[kv[1]] = n;
                    }
                }
        } catch { }
        dicts[lang] = d;
        return d;
    }

    public static void Preload(string lang) {
        // Loads a language on a pool thread so the first Suggest or Learn need not pay for it; a
        // caller arriving meanwhile waits on the lock.
        ThreadPool.QueueUserWorkItem(delegate { lock (sync) Get(lang); });
    }

    public static bool IsWordChar(char c) { return char.IsLetter(c) || c == '\'' || c == '\u2019'; }

    /// <summary>
    /// A word can be offered if the dictionary has it or it has been learned at least NewWordMin
    /// times.
    /// </summary>
    private static bool Usable(Dict d, string w, int userCount) {
        return d.Rank.ContainsKey(w) || userCount >= NewWordMin;
    }

    // Ordered completion candidates for the word being typed (display-cased)
    public static List<string> Suggest(string lang, string prefix, string prev, int n) {
        lock (sync) {
            Dict d = Get(lang);
            List<string> r = new List<string>();
            // Prefix and previous word are normalised the way Learn stores words: curly apostrophe
            // to straight, then lower case.
            string p = (prefix ?? "").Replace('\u2019', '\'').ToLowerInvariant();
            string pv = (string.IsNullOrEmpty(prev) ? null : prev.Replace('\u2019', '\'').ToLowerInvariant());
            Dictionary<string, int> next = null;
            if (pv != null) d.Next.TryGetValue(pv, out next);

            // Start from the best simple completions, scored, then add typo corrections below
            Dictionary<string, double> pool = new Dictionary<string, double>(StringComparer.Ordinal);
            // With no prefix only next-word predictions are offered, scored by their raw pair
            // count; without a previous-word entry the result is empty.
            if (p.Length == 0) {
                if (next == null) return r;
                foreach (KeyValuePair<string, int> kv in next) {
                    int uc;
                    d.User.TryGetValue(kv.Key, out uc);
                    if (Usable(d, kv.Key, uc)) pool[kv.Key] = kv.Value;
                }
            } else {
                int shown = 0;
                // Words is in rank order, so this keeps the 40 most frequent dictionary words that
                // strictly extend the prefix; the typed word itself never counts.
                for (int i = 0; i < d.Words.Length && shown < 40; i++) {
                    string w = d.Words[i];
                    if (w.Length <= p.Length || !w.StartsWith(p, StringComparison.Ordinal)) continue;
                    shown++;
                    pool[w] = Score(d, w, i, next);
                }
                // Learned words not already pooled are added: dictionary words past the 40-word
                // cap keep their real rank, other words need NewWordMin uses and score with no
                // rank.
                foreach (KeyValuePair<string, int> kv in d.User) {
                    string w = kv.Key;
                    if (pool.ContainsKey(w) || w.Length <= p.Length || !w.StartsWith(p, StringComparison.Ordinal)) continue;
                    int rnk;
                    if (d.Rank.TryGetValue(w, out rnk)) pool[w] = Score(d, w, rnk, next);
                    else if (kv.Value >= NewWordMin) pool[w] = Score(d, w, -1, next);
                }

                // Typo corrections, only when the typed word itself is unknown. With known
                // completions present, one correction is added below them.
                int typedUses;
                d.User.TryGetValue(p, out typedUses);
                if (p.Length >= 3 && !Usable(d, p, typedUses)) {
                    bool anyKnown = pool.Count > 0;
                    double minKnown = 0;
                    // Score never returns less than zero, so minKnown stays 0 and a correction
                    // added next to known completions scores -1, below all of them.
                    foreach (double v in pool.Values) minKnown = Math.Min(minKnown, v);
                    // A 3-letter prefix that already has completions gets no correction; with
                    // completions one correction is wanted, without them up to n.
                    List<KeyValuePair<string, int>> fixes = (anyKnown && p.Length < 4) ? new List<KeyValuePair<string, int>>() : Corrections(d, p, anyKnown ? 1 : n);
                    if (anyKnown && fixes.Count > 0) {
                        // keep only the best known completions, leaving room for the correction
                        List<KeyValuePair<string, double>> byScore = new List<KeyValuePair<string, double>>(pool);
                        byScore.Sort(delegate(KeyValuePair<string, double> a, KeyValuePair<string, double> b) { return b.Value.CompareTo(a.Value); });
                        // Drops everything from index n-1 on, so with n = 3 the two best
                        // completions stay and the correction takes the third slot.
                        for (int i = n - 1; i < byScore.Count; i++) pool.Remove(byScore[i].Key);
                    }
                    for (int i = 0; i < fixes.Count; i++) {
                        if (pool.ContainsKey(fixes[i].Key)) continue;
                        int rk;
                        if (!d.Rank.TryGetValue(fixes[i].Key, out rk)) rk = -1;
                        // Without completions a correction scores like a word, cut to 5% when its
                        // distance is 2.
                        pool[fixes[i].Key] = anyKnown ? minKnown - 1 : Score(d, fixes[i].Key, rk, next) * (fixes[i].Value <= 1 ? 1.0 : 0.05);
                    }
                }
            }

            List<KeyValuePair<string, double>> order = new List<KeyValuePair<string, double>>(pool);
            // Higher score first; equal scores fall back to ordinal word order so the list is
            // stable between calls.
            order.Sort(delegate(KeyValuePair<string, double> a, KeyValuePair<string, double> b) {
                int o = b.Value.CompareTo(a.Value);
                if (o != 0) return o;
                return string.CompareOrdinal(a.Key, b.Key);
            });
            string disp;
            for (int i = 0; i < order.Count && r.Count < n; i++) {
                r.Add(d.Display.TryGetValue(order[i].Key, out disp) ? disp : order[i].Key);
            }
            return r;
        }
    }

    // Typo corrections: dictionary words and the user's own words within edit distance
    // 1 (2 when the typed word is long). Closest first; the dictionary's own frequency
    // order breaks ties, and user-confirmed words get a boost.
    private static List<KeyValuePair<string, int>> Corrections(Dict d, string p, int n) {
        // Words of 7 or more letters may be two edits away, shorter ones only one.
        int max = p.Length >= 7 ? 2 : 1;
        List<KeyValuePair<string, double>> cand = new List<KeyValuePair<string, double>>();
        for (int i = 0; i < d.Words.Length; i++) {
            string w = d.Words[i];
            if (Math.Abs(w.Length - p.Length) > max) continue;
            int dist = Distance(p, w, max);
            if (dist > max) continue;
            // The distance dominates the sort key; within one distance lower rank wins and each
            // learned use, up to 20, takes 100 off. At distance 1 and rank 500 with 5 uses the key
            // is 1000000 + 500 - 500 = 1000000.
            cand.Add(new KeyValuePair<string, double>(w, dist * 1000000.0 + i - 100 * UserCount(d, w)));
        }
        foreach (KeyValuePair<string, int> kv in d.User) {
            // the user's own words outside the dictionary, once used often enough
            if (kv.Value < NewWordMin || d.Rank.ContainsKey(kv.Key)) continue;
            if (Math.Abs(kv.Key.Length - p.Length) > max) continue;
            int dist = Distance(p, kv.Key, max);
            // Distance 0 is skipped: that word is what was typed, not a correction.
            if (dist <= 0 || dist > max) continue;
            // Learned words outside the dictionary sort after all dictionary words at the same
            // distance, moved up by their use count capped at 1000.
            cand.Add(new KeyValuePair<string, double>(kv.Key, dist * 1000000.0 + d.Words.Length - Math.Min(kv.Value, 1000)));
        }
        cand.Sort(delegate(KeyValuePair<string, double> a, KeyValuePair<string, double> b) { return a.Value.CompareTo(b.Value); });
        List<KeyValuePair<string, int>> r = new List<KeyValuePair<string, int>>();
        // The distance is recovered by rounding the key over a million; 1000400 gives 1.0004,
        // which rounds to 1.
        for (int i = 0; i < cand.Count && r.Count < n; i++) r.Add(new KeyValuePair<string, int>(cand[i].Key, (int)(cand[i].Value / 1000000.0 + 0.5)));
        return r;
    }

    private static int UserCount(Dict d, string w) {
        int c;
        // Capped at 20 so heavy use cannot outweigh a full edit in the sort key.
        return d.User.TryGetValue(w, out c) ? Math.Min(c, 20) : 0;
    }

    // Damerau-Levenshtein (optimal string alignment), banded: returns max+1 early when
    // the distance is certainly greater than max
    internal static int Distance(string a, string b, int max) {
        int la = a.Length, lb = b.Length;
        int[,] m = new int[la + 1, lb + 1];
        for (int i = 0; i <= la; i++) m[i, 0] = i;
        for (int j = 0; j <= lb; j++) m[0, j] = j;
        for (int i = 1; i <= la; i++) {
            int rowMin = int.MaxValue;
            for (int j = 1; j <= lb; j++) {
                int cost = a[i - 1] == b[j - 1] ? 0 : 1;
                int v = Math.Min(Math.Min(m[i - 1, j] + 1, m[i, j - 1] + 1), m[i - 1, j - 1] + cost);
                // Swapping two adjacent letters costs one edit, so "teh" is at distance 1 from
                // "the".
                if (i > 1 && j > 1 && a[i - 1] == b[j - 2] && a[i - 2] == b[j - 1]) v = Math.Min(v, m[i - 2, j - 2] + 1);
                m[i, j] = v;
                if (v < rowMin) rowMin = v;
            }
            if (rowMin > max) return max + 1;
        }
        return m[la, lb];
    }

    private static double Score(Dict d, string w, int rank, Dictionary<string, int> next) {
        // Rank 0 scores 1.0, rank 100 scores 0.5, no rank scores 0. Learned uses add 0.25 each up
        // to 20 (at most 5), and pair counts add 0.5 each up to 10 (at most 5), so habits can
        // outrank frequency.
        double s = rank >= 0 ? 1.0 / (1 + rank / 100.0) : 0;
        int uc;
        if (d.User.TryGetValue(w, out uc)) s += 0.25 * Math.Min(uc, 20);
        int nc;
        if (next != null && next.TryGetValue(w, out nc)) s += 0.5 * Math.Min(nc, 10);
        return s;
    }

    // Counts a use of `word` and teaches the next-word table that it follows `prev`.
    public static void Learn(string lang, string prev, string word) {
        // An unusable word records nothing; an unusable previous word still lets the word be
        // counted, just with no pair.
        if (!Learnable(word)) return;
        string w = word.Replace('\u2019', '\'').ToLowerInvariant();
        string pv = (Learnable(prev) ? prev.Replace('\u2019', '\'').ToLowerInvariant() : null);
        lock (sync) {
            Dict d = Get(lang);
            int c;
            d.User.TryGetValue(w, out c);
            d.User[w] = c + 1;
            if (pv != null) {
                Dictionary<string, int> inner;
                if (!d.Next.TryGetValue(pv, out inner)) {
                    // Pruning happens before a new previous word is added; it may free nothing, so
                    // the table can go past MaxNext.
                    if (d.Next.Count >= MaxNext) Prune(d);
                    inner = new Dictionary<string, int>(StringComparer.Ordinal);
                    d.Next[pv] = inner;
                }
                int nc;
                inner.TryGetValue(w, out nc);
                inner[w] = nc + 1;
            }
            // Pruning removes every word used only once, not just enough to get under MaxUser.
            if (d.User.Count > MaxUser) Prune(d);
            d.Dirty = true;
        }
    }

    /// <summary>
    /// Accepts 2 to 40 word characters that start and end with a letter. "it's", "Sofia" and "NATO"
    /// pass; "'tis" and "McDonald" (2 interior capitals, not 7) fail.
    /// </summary>
    private static bool Learnable(string w) {
        if (string.IsNullOrEmpty(w) || w.Length < 2 || w.Length > 40) return false;
        int uppers = 0;
        for (int i = 0; i < w.Length; i++) {
            char c = w[i];
            if (!IsWordChar(c)) return false;
            if (i > 0 && char.IsUpper(c)) uppers++;
        }
        // interior capitals only when the whole rest of the word is upper case
        return char.IsLetter(w[0]) && char.IsLetter(w[w.Length - 1]) && (uppers == 0 || uppers == w.Length - 1);
    }

    private static void Prune(Dict d) {
        // drop one-off user words
        List<string> drop = new List<string>();
        // Keys are collected first because a Dictionary cannot be changed while it is being
        // enumerated.
        foreach (KeyValuePair<string, int> kv in d.User) if (kv.Value <= 1) drop.Add(kv.Key);
        foreach (string k in drop) d.User.Remove(k);
        // Pair data is pruned only at the cap, dropping previous words whose following counts add
        // up to 1 or less.
        if (d.Next.Count >= MaxNext) {
            List<string> dropNext = new List<string>();
            foreach (KeyValuePair<string, Dictionary<string, int>> kv in d.Next) {
                int sum = 0;
                foreach (int v in kv.Value.Values) sum += v;
                if (sum <= 1) dropNext.Add(kv.Key);
            }
            foreach (string k in dropNext) d.Next.Remove(k);
        }
    }

    /// <summary>
    /// Only dirty languages are written, each file rewritten whole; if writing throws, Dirty stays
    /// set and the next Save tries again.
    /// </summary>
    public static void Save() {
        lock (sync) {
            foreach (KeyValuePair<string, Dict> kv in dicts) {
                Dict d = kv.Value;
                if (!d.Dirty) continue;
                try {
                    Directory.CreateDirectory(App.DataDir);
                    StringBuilder u = new StringBuilder();
                    foreach (KeyValuePair<string, int> w in d.User) u.Append(w.Key).Append('\t').Append(w.Value).Append('\n');
                    WriteAtomic(UserFile(kv.Key), u.ToString());
                    StringBuilder x = new StringBuilder();
                    foreach (KeyValuePair<string, Dictionary<string, int>> a in d.Next)
                        foreach (KeyValuePair<string, int> b in a.Value) x.Append(a.Key).Append('\t').Append(b.Key).Append('\t').Append(b.Value).Append('\n');
                    WriteAtomic(NextFile(kv.Key), x.ToString());
                    d.Dirty = false;
                } catch { }
            }
        }
    }

    /// <summary>
    /// The text goes to a .tmp sibling first, so a failure while writing leaves the existing file
    /// as it was. No byte-order mark is written.
    /// </summary>
    private static void WriteAtomic(string path, string text) {
        string tmp = path + ".tmp";
        File.WriteAllText(tmp, text, new UTF8Encoding(false));
        if (File.Exists(path)) File.Delete(path);
        File.Move(tmp, path);
    }

    /// <summary>
    /// Clears learned counts and pairs for loaded languages and deletes both languages' files
    /// whether loaded or not; the embedded word lists stay. Dirty is cleared so Save has nothing to
    /// write until the next Learn.
    /// </summary>
    public static void Forget() {
        lock (sync) {
            foreach (Dict d in dicts.Values) { d.User.Clear(); d.Next.Clear(); d.Dirty = false; }
            foreach (string lang in new[] { "bg", "en" }) {
                try { File.Delete(UserFile(lang)); } catch { }
                try { File.Delete(NextFile(lang)); } catch { }
            }
        }
    }

    // Secure-input detection: UI Automation IsPassword on the focused element, loaded
    // through reflection so the program still starts where the assembly is absent.
    private static bool uiaTried;
    private static Type aeType;
    /// <summary>
    /// The assembly load is tried once; if it fails aeType stays null and this returns false from
    /// then on. Any exception also gives false.
    /// </summary>
    public static bool FocusIsPassword() {
        try {
            if (!uiaTried) {
                uiaTried = true;
                Assembly a = Assembly.Load("UIAutomationClient, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                aeType = a.GetType("System.Windows.Automation.AutomationElement");
            }
            if (aeType == null) return false;
            // FocusedElement is static, so it is read with a null target; IsPassword is then read
            // from the element's Current property set.
            object fe = aeType.GetProperty("FocusedElement").GetValue(null, null);
            if (fe == null) return false;
            object cur = aeType.GetProperty("Current").GetValue(fe, null);
            object v = cur.GetType().GetProperty("IsPassword").GetValue(cur, null);
            return (v is bool) && (bool)v;
        } catch { return false; }
    }

    // Shape a dictionary completion to the case of what was typed: "SO"->"SOFIA", "So"->"Sofia".
    // A typed word starting lower case leaves the completion as it is.
    public static string MatchCase(string word, string typed, string lang) {
        if (string.IsNullOrEmpty(word)) return word;
        bool titled = !string.IsNullOrEmpty(typed) && char.IsUpper(typed[0]);
        // All-caps needs at least two letters and one letter with case: "SO" gives "SOFIA", while
        // a lone "I" counts only as titled.
        bool allUpper = titled && typed.Length > 1 && typed.ToUpperInvariant() == typed && typed.ToLowerInvariant() != typed;
        if (allUpper) return word.ToUpperInvariant();
        if (titled || ("en".Equals(lang) && word.StartsWith("i'"))) return char.ToUpperInvariant(word[0]) + word.Substring(1);
        return word;
    }
}

// A button that never takes keyboard focus (tab or click)
internal class NoFocusButton : Button {
    /// <summary>
    /// Not selectable, so a click does not take focus; no tab stop, so Tab skips it; mnemonics off,
    /// so an ampersand in the text is shown as typed.
    /// </summary>
    public NoFocusButton() { SetStyle(ControlStyles.Selectable, false); TabStop = false; UseMnemonic = false; }
    /// <summary>
    /// No focus rectangle is drawn.
    /// </summary>
    protected override bool ShowFocusCues { get { return false; } }
}
