/*
 * Tests for the custom-button editor, run against one NumPadForm started for each test instance.
 * They check that activating rows adds buttons to the keyboard at once, and that those buttons
 * send their text or captured key combination. They also check that export and import bring the
 * buttons back in normalized form, and that the per-row hint and the close prompt behave. At and
 * FileButton depend on the editor adding its controls in a fixed order: four leading controls, ten
 * per row, and the file buttons from index 85 on.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class CustomTests : ProgramTest {
    readonly NumPadForm f = Start();
    CustomForm Editor() { f.OpenCustom(); return Open<CustomForm>(); }
    // Part p of row r of the editor: 1 Active, 2 label, 3 type, 4 key, 6 text, 7 Save, 8 Clear, 9 hint.
    static T At<T>(CustomForm e, int r, int p) where T : Control { return (T)e.Controls[4 + 10 * r + p]; }
    static Button FileButton(CustomForm e, int i) { return (Button)e.Controls[85 + i]; }   // 0 export, 1 import

    [Fact]
    public void ButtonsMadeInTheEditorAppearAtOnceAndSendTheirTextOrKey() {
        int h = f.ClientSize.Height;
        CustomForm e = Editor();
        At<TextBox>(e, 0, 2).Text = "Hi";
        At<TextBox>(e, 0, 6).Text = "Hello!";
        At<CheckBox>(e, 0, 1).Checked = true;
        At<TextBox>(e, 1, 2).Text = "Copy";
        At<ComboBox>(e, 1, 3).SelectedIndex = 1;
        At<KeyCaptureBox>(e, 1, 4).SetKey('C', Mods.Ctrl);
        At<CheckBox>(e, 1, 1).Checked = true;
        // Two active buttons grow the form by a sixth of its height; 600 becomes 700 in integer
        // arithmetic.
        Assert.Equal(h * 7 / 6, f.ClientSize.Height);

        Click(Key(f, "Hi"));
        Assert.Equal(Chars("Hello!"), Sent());
        Click(Key(f, "Copy"));
        // A key-type button with Ctrl holds the modifier down around the key press.
        Assert.Equal(Down(VK.LCONTROL) + Press('C') + Up(VK.LCONTROL), Sent());

        f.UiSetShowCustom(false);
        Assert.Equal(h, f.ClientSize.Height);
        Assert.DoesNotContain(f.Controls.OfType<NoFocusButton>(), b => b.Text == "Hi");
        Settings s = Settings.Load();
        // Hiding custom buttons is saved at once; row 1 keeps type "key", VK 67 for 'C' and mods 2
        // for Ctrl.
        Assert.Equal(new object[] { false, "key", 67, 2 }, new object[] { s.ShowCustom, s.Custom[1].Type, s.Custom[1].Vk, s.Custom[1].Mods });
    }

    [Fact]
    public void AnExportedFileImportedAfterAClearBringsTheButtonsBack() {
        f.Config.Custom[0] = new CustomButton { Label = "Hi", Active = true };
        f.UiCustomChanged();
        CustomForm e = Editor();
        string file = Path.Combine(Home, "buttons.json");
        Answer(file, DialogResult.OK);
        Click(FileButton(e, 0));
        Click(At<Button>(e, 0, 8));
        Assert.DoesNotContain(f.Controls.OfType<NoFocusButton>(), b => b.Text == "Hi");

        // Import asks before replacing; a No answer leaves row 0 as the Clear left it.
        Answer(file, DialogResult.No);
        Click(FileButton(e, 1));
        Assert.Equal("", f.Config.Custom[0].Label);
        // A Yes answer refreshes both the editor row and the keyboard button.
        Answer(file, DialogResult.Yes);
        Click(FileButton(e, 1));
        Assert.Equal("Hi", At<TextBox>(e, 0, 2).Text);
        Assert.Contains(f.Controls.OfType<NoFocusButton>(), b => b.Text == "Hi");

        // Imported buttons are normalized like saved ones; a file without buttons changes nothing.
        File.WriteAllText(file, "{\"App\":\"NumPad\",\"Custom\":[" + string.Join(",", Enumerable.Repeat("{\"Label\":\"K\",\"Active\":true,\"Type\":\"key\",\"Vk\":300}", 9)) + "]}");
        Answer(file, DialogResult.Yes);
        Click(FileButton(e, 1));
        // VK 300 normalizes to 0, which leaves every key button incomplete and so inactive; nine
        // file entries still yield App.CustomCount buttons.
        Assert.Equal(App.CustomCount, Settings.Load().Custom.Count);
        Assert.True(Settings.Load().Custom.All(b => b.Label == "K" && !b.Active));
        File.WriteAllText(file, "{\"App\":\"NumPad\",\"Custom\":[]}");
        Answer(file, DialogResult.OK);
        Click(FileButton(e, 1));
        Assert.Equal("K", Settings.Load().Custom[0].Label);
    }

    [Fact]
    public void TheEditorHintsAtWhatIsMissingAndAsksBeforeDroppingEdits() {
        CustomForm e = Editor();
        Label hint = At<Label>(e, 0, 9);
        Assert.Equal(Localizer.Translate("cNeedLabel"), hint.Text);
        // Choosing the key type with neither label nor key asks for both.
        At<ComboBox>(e, 0, 3).SelectedIndex = 1;
        Assert.Equal(Localizer.Translate("cNeedBoth"), hint.Text);
        At<TextBox>(e, 0, 2).Text = "Esc";
        Assert.Equal(Localizer.Translate("cNeedKey"), hint.Text);
        // The Active box stays disabled until the row is complete.
        Assert.False(At<CheckBox>(e, 0, 1).Enabled);
        At<KeyCaptureBox>(e, 0, 4).SetKey(VK.ESCAPE, 0);
        Assert.Equal("", hint.Text);
        Assert.True(At<Button>(e, 0, 7).Enabled);   // dirty

        // Cancelling the unsaved-changes prompt keeps the editor open; Yes saves the row, which
        // stays inactive since it was never checked.
        Answer(DialogResult.Cancel);
        e.Close();
        Assert.False(e.IsDisposed);
        Answer(DialogResult.Yes);
        e.Close();
        Assert.Equal(VK.ESCAPE, Settings.Load().Custom[0].Vk);
        Assert.False(Settings.Load().Custom[0].Active);
    }
}
