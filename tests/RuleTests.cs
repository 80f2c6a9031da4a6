/*
 * Unit tests of the rules behind the app: key naming, completeness and normalization of custom
 * buttons, settings loading, and the Predictor's ranking, next-word, correction and case logic.
 * They call static members directly and read the word files after Predictor.Save.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class RuleTests : ProgramTest {
    [Fact]
    public void KeyNamesPutModifiersInOneOrderAndFallBackByRange() {
        // Mods 15 sets all four flags, named in Ctrl, Shift, Alt, Win order; a VK of 0 gives an
        // empty name even with modifiers.
        Assert.Equal("Ctrl+Shift+Alt+Win+C", KeyNames.Combo(67, 15));
        Assert.Equal("", KeyNames.Combo(0, 2));
        // Named keys, then the keypad, function keys, the US layout's characters, and the Keys names.
        Assert.Equal(new[] { "Pause", "Num 7", "F12", ";", "[", "BrowserBack" },
            new[] { 19, 103, 123, VK.OEM_1, VK.OEM_4, 166 }.Select(KeyNames.Key));
    }

    [Fact]
    public void CustomButtonsSendTheirLabelWhenEmptyAndNormalizeToWhatCanBeSent() {
        // Without Text the label is sent trimmed; a Text is sent exactly, spaces included.
        Assert.Equal("Hi", new CustomButton { Label = " Hi " }.SendText());
        Assert.Equal(" a@b.c ", new CustomButton { Label = "Mail", Text = " a@b.c " }.SendText());
        // A blank label is never complete; with the second argument false a VK is needed, so 0
        // fails and 67 passes.
        Assert.False(CustomButton.IsComplete("  ", true, 0, "x"));
        Assert.False(CustomButton.IsComplete("Copy", false, 0, ""));
        Assert.True(CustomButton.IsComplete("Copy", false, 67, ""));

        // Normalizing trims the label and cuts it to fifteen characters, clears the out-of-range
        // VK 300 to 0, keeps the low four mod bits (0x1F to 15) and clears Active.
        CustomButton n = new CustomButton { Active = true, Label = "  a label longer than fifteen ", Type = "key", Vk = 300, Mods = 0x1F }.Normalized();
        Assert.Equal("a label longer ", n.Label);
        Assert.Equal(new object[] { "key", 0, 15, false }, new object[] { n.Type, n.Vk, n.Mods, n.Active });
        // A key button with no key falls back to the text type.
        Assert.Equal("text", new CustomButton { Type = "key" }.Normalized().Type);
        // Mods alone do not make a button non-empty.
        Assert.True(new CustomButton { Mods = 3 }.Empty());
    }

    [Fact]
    public void SettingsLoadNormalizesWhatTheFileHolds() {
        Directory.CreateDirectory(App.DataDir);
        File.WriteAllText(Path.Combine(App.DataDir, "settings.json"),
            "{\"Layout\":\"gone\",\"Lang\":\"de\",\"Opacity\":30,\"QwertyLang\":\"en\",\"DefaultsVer\":1," +
            "\"Custom\":[null,{\"Label\":\"Ok\",\"Active\":true,\"Type\":\"key\",\"Vk\":13}]}");
        // An unknown layout and language fall back to qwerty and bg, and the opacity of 30 becomes
        // 100.
        Settings s = Settings.Load();
        Assert.Equal(new object[] { "qwerty", "bg", 100, "en" }, new object[] { s.Layout, s.Lang, s.Opacity, s.QwertyLang });
        Assert.Equal(App.CustomCount, s.Custom.Count);
        // The null entry becomes an empty, inactive button and the list is padded to
        // App.CustomCount.
        Assert.True(s.Custom[1].Active && !s.Custom[0].Active);

        // The one-time reset runs for a file from before it, and once.
        File.WriteAllText(Path.Combine(App.DataDir, "settings.json"), "{\"Layout\":\"nav\",\"Layouts\":{\"qwerty\":{\"Width\":9}}}");
        s = Settings.Load();
        Assert.Equal("qwerty", s.Layout);
        // A file without DefaultsVer loses Layout and Layouts; saving writes the version, so the
        // next load keeps nav.
        Assert.Empty(s.Layouts);
        s.Layout = "nav";
        s.Save();
        Assert.Equal("nav", Settings.Load().Layout);

        File.WriteAllText(Path.Combine(App.DataDir, "settings.json"), "not json");
        // Text that is not JSON loads as defaults.
        Assert.Equal(100, Settings.Load().Opacity);
    }

    [Fact]
    public void PredictorRanksCompletionsByTheListAndByUse() {
        // With nothing learned, order follows the built-in list.
        Assert.Equal(new List<string> { "the", "that", "this" }, Predictor.Suggest("en", "th", null, 3));
        for (int i = 0; i < 5; i++) Predictor.Learn("en", null, "they");
        // Five uses lift "they" above the list's top words.
        Assert.Equal("they", Predictor.Suggest("en", "th", null, 3)[0]);
        Assert.Equal("което", Predictor.Suggest("bg", "ко", null, 1)[0]);

        // A word the list lacks is offered from its third use.
        Predictor.Learn("en", null, "zorbly");
        Predictor.Learn("en", null, "zorbly");
        Assert.DoesNotContain("zorbly", Predictor.Suggest("en", "zorb", null, 3));
        // Case is folded when learning, so "Zorbly" is the third use and the word comes back
        // lowercase for a lowercase prefix.
        Predictor.Learn("en", null, "Zorbly");
        Assert.Equal("zorbly", Predictor.Suggest("en", "zorb", null, 3)[0]);
    }

    [Fact]
    public void PredictorOffersTheNextWordOnlyAfterAKnownPair() {
        // An empty prefix with no previous word offers nothing.
        Assert.Empty(Predictor.Suggest("en", "", null, 3));
        Predictor.Learn("en", "Good", "morning");
        // Previous words match without case: learned after "Good", found after "good".
        Assert.Equal(new List<string> { "morning" }, Predictor.Suggest("en", "", "good", 3));
        Assert.Empty(Predictor.Suggest("en", "", "bad", 3));
        // A learned pair also lifts its word among the completions.
        Assert.Equal("morning", Predictor.Suggest("en", "mo", "good", 1)[0]);
    }

    [Fact]
    public void PredictorCorrectsOnlyUnknownWords() {
        // Nothing completes it: corrections only, closest first.
        Assert.Equal(new List<string> { "the", "ten", "th" }, Predictor.Suggest("en", "teh", null, 3));
        // Long words allow two edits, which rank below one.
        Assert.Equal(new List<string> { "because", "became" }, Predictor.Suggest("en", "becuase", null, 3));
        // Known completions keep their places and one correction comes last.
        Assert.Equal(new List<string> { "where", "wherever", "her" }, Predictor.Suggest("en", "wher", null, 3));
        // A known word is not corrected.
        Assert.DoesNotContain("the", Predictor.Suggest("en", "then", null, 5));
        // An adjacent swap counts as one edit, so abcd to badc takes two.
        Assert.Equal(2, Predictor.Distance("abcd", "badc", 3));
        // The strings differ in all six places, but with a limit of 2 the result is 3, one past
        // the limit.
        Assert.Equal(3, Predictor.Distance("abcdef", "uvwxyz", 2));
    }

    [Fact]
    public void PredictorShapesCaseAndLearnsOnlyPlainWords() {
        Assert.Equal(new[] { "SOFIA", "Sofia", "sofia", "I'm", "S" },
            new[] { Predictor.MatchCase("sofia", "SO", "bg"), Predictor.MatchCase("sofia", "So", "bg"),
                    Predictor.MatchCase("sofia", "so", "bg"), Predictor.MatchCase("i'm", "i", "en"), Predictor.MatchCase("s", "S", "en") });
        // None of these is learned: too short, holding a digit, mixed case, ending in an
        // apostrophe, or 41 letters long.
        foreach (string w in new[] { "a", "x2", "McDonald", "rock'", new string('a', 41) })
            for (int i = 0; i < 3; i++) Predictor.Learn("en", null, w);
        // The three case forms merge into one word counted three times and stored lowercase.
        Predictor.Learn("en", null, "NASA"); Predictor.Learn("en", null, "nasa"); Predictor.Learn("en", null, "Nasa");
        Predictor.Save();
        string[] learned = File.ReadAllLines(Path.Combine(App.DataDir, "learned_en.txt"));
        Assert.Equal(new[] { "nasa\t3" }, learned);
    }
}
