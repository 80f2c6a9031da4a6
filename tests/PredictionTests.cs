/*
 * Tests for the suggestion bar, each starting with the form shown and switched to English. Type
 * clicks the Char key for each letter by its uppercase VK, and Space for blanks. Bar reads the
 * visible, enabled buttons that have no Tag.
 */
using System.IO;
using System.Linq;
using Xunit;

public class PredictionTests : ProgramTest {
    readonly NumPadForm f = Start();

    public PredictionTests() {
        f.Show();
        Click(Key(f, k => k.Kind == KeyKind.Lang));   // English
    }

    void Type(string s) {
        // Char keys carry the uppercase letter codes, so 't' is found by VK 84.
        foreach (char c in s) Click(Key(f, k => c == ' ' ? k.Vk == VK.SPACE : k.Kind == KeyKind.Char && k.Vk == char.ToUpper(c)));
    }
    string[] Bar() { return f.Controls.OfType<NoFocusButton>().Where(b => b.Tag == null && b.Visible && b.Enabled).Select(b => b.Text).ToArray(); }

    [Fact]
    public void APrefixShowsSuggestionsAndAPickReplacesItInItsCase() {
        Click(Key(f, k => k.Vk == VK.LSHIFT));
        Type("th");
        Assert.Equal(new[] { "the", "that", "this", "there", "they" }, Bar());
        Sent();
        Click(f.Controls.OfType<NoFocusButton>().First(b => b.Text == "there"));
        // Shift made the prefix "Th", so the pick is capitalized; two backspaces remove the two
        // typed letters before the word and a space are typed.
        Assert.Equal(Press(VK.BACK) + Press(VK.BACK) + Chars("There "), Sent());
    }

    [Fact]
    public void FinishedWordsAreLearnedSavedAndPredictTheNextUntilForgotten() {
        Type("go up go ");
        Assert.Equal(new[] { "up" }, Bar());
        Predictor.Save();
        // "go" was finished twice and "up" once, and the pair file holds each neighbouring pair
        // once.
        Assert.Equal(new[] { "go\t2", "up\t1" }, File.ReadAllLines(Path.Combine(App.DataDir, "learned_en.txt")).OrderBy(l => l));
        Assert.Equal(new[] { "go\tup\t1", "up\tgo\t1" }, File.ReadAllLines(Path.Combine(App.DataDir, "next_en.txt")).OrderBy(l => l));

        f.UiForget();
        Assert.Empty(Bar());
        Assert.False(File.Exists(Path.Combine(App.DataDir, "learned_en.txt")));
    }

    [Fact]
    public void OnlyLettersAndBackspaceKeepTheWord() {
        Type("thx");
        Click(Key(f, k => k.Vk == VK.BACK));
        // Backspace removes the x, leaving the prefix "th".
        Assert.Equal("the", Bar()[0]);
        Type("1");
        Assert.Empty(Bar());
        Type("go ");
        Click(Key(f, k => k.Vk == VK.LEFT));
        Type("up ");
        Predictor.Save();
        Assert.Equal("", File.ReadAllText(Path.Combine(App.DataDir, "next_en.txt")));   // the arrow parted the words
    }

    [Fact]
    public void ThePredictionAndLearningSwitchesActAtOnce() {
        int withBar = f.ClientSize.Height;
        f.UiSetPredict(false);
        // Turning prediction off removes the bar's sixth of the height.
        Assert.Equal(withBar * 5 / 6, f.ClientSize.Height);
        Type("go ");
        Assert.Empty(Bar());
        f.UiSetPredict(true);
        Assert.Equal(withBar, f.ClientSize.Height);
        f.UiSetLearn(false);
        Type("zz zz zz ");
        Predictor.Save();
        Assert.False(File.Exists(Path.Combine(App.DataDir, "learned_en.txt")));
        Settings s = Settings.Load();
        Assert.True(s.Predict && !s.Learn);
        // Bar visibility is stored per keyboard.
        Assert.True(s.Layouts["qwerty"].Bar);
    }
}
