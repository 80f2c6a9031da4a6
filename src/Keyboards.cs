/*
 * Builds the on-screen keyboards as rows of KeyDef objects, one definition per keyboard id. Find
 * picks the id and assembles its rows with small factory helpers: K for a plain virtual key, C for
 * a character key, Mod for a latched modifier, T for literal text, Media for captioned media keys
 * and Special for the settings and layout keys. Row flattens its mixed arguments, so a digit
 * string expands into one plain key per character, with the character code as the VK. Every call
 * builds new objects, so a caller may change a returned definition without affecting later calls.
 */
using System.Collections.Generic;

// One key of an on-screen keyboard.
internal sealed class KeyDef {
    public KeyKind Kind;
    /// <summary>
    /// The virtual-key code; Text, Special and Lang keys leave it at 0.
    /// </summary>
    public ushort Vk;
    public int Mods;
    public string Caption;   // a Localizer key for keys whose caption carries words
    public string Text;      // what a Text key types; "settings" or "layout" for a Special key
    public float Width = 1;  // in key widths
}

/// <summary>
/// Id is the string that was passed to Find; Rows runs from the top row down, each row from left to
/// right.
/// </summary>
internal sealed class KeyboardDef {
    public string Id;
    public KeyDef[][] Rows;
}

// The nine keyboard types, in the order of the lay.* names.
internal static class Keyboards {
    /// <summary>
    /// Find returns a definition for each entry here and null for anything else.
    /// </summary>
    public static readonly string[] Order = { "digits", "numpad", "account", "excel", "qwerty", "nav", "fn", "media", "symbols" };

    // A fresh definition each time, or null for an id that is not a keyboard.
    public static KeyboardDef Find(string id) {
        // Ids match exactly and with case, so "Digits" falls through to null.
        switch (id) {
            // Digit strings become plain keys whose VK is the character code, so '7' becomes VK
            // 55; the bottom row pairs a double-width 0 with a double-width Enter, so every row
            // spans four key widths.
            case "digits": return Make(id,
                Row("789", K(VK.BACK)),
                Row("456", Special("settings")),
                Row("123", Special("layout")),
                Row(K('0', 2), K(VK.RETURN, 2)));
            // The digit strings still send the top-row digit VKs, not keypad ones; only the
            // operator row and Decimal use keypad codes.
            case "numpad": return Make(id,
                Row(K(VK.DIVIDE), K(VK.MULTIPLY), K(VK.SUBTRACT), K(VK.ADD)),
                Row("789", Special("settings")),
                Row("456", Special("layout")),
                Row("123", K(Decimal)),
                Row(K('0', 2), K(VK.RETURN, 2)));
            // T keys type their text as it is, so "00" and "000" enter several zeros with one
            // press.
            case "account": return Make(id,
                Row(K(VK.TAB), K(VK.DIVIDE), K(VK.MULTIPLY), K(VK.SUBTRACT), K(VK.BACK)),
                Row("789", K(VK.ADD), T("%")),
                Row("456", T("00"), Special("settings")),
                Row("123", T("000"), Special("layout")),
                Row(K('0', 2), K(Decimal), K(VK.RETURN, 2)));
            // VK.F1 + 1 is F2, since the function key codes are consecutive.
            case "excel": return Make(id,
                Row(K(VK.ESCAPE), K(VK.F1 + 1), K(VK.DIVIDE), K(VK.MULTIPLY), K(VK.SUBTRACT), K(VK.BACK)),
                Row("789", K(VK.ADD), T("="), K(VK.DELETE)),
                Row("456", K(VK.TAB), K(VK.UP), Special("settings")),
                Row("123", K(VK.LEFT), K(VK.DOWN), K(VK.RIGHT)),
                Row(K('0', 2), K(Decimal), K(VK.RETURN, 2), Special("layout")));
            // Letters and digits are Char keys whose character codes equal their US VKs, and
            // punctuation uses the OEM codes; both Shift keys are the same LSHIFT modifier, Caps
            // has its own kind, and the Lang key carries no VK.
            case "qwerty": return Make(id,
                Row(C(VK.OEM_3), C("1234567890"), C(VK.OEM_MINUS), C(VK.OEM_PLUS), K(VK.BACK, 2)),
                Row(K(VK.TAB, 1.5f), C("QWERTYUIOP"), C(VK.OEM_4), C(VK.OEM_6), C(VK.OEM_5, 1.5f)),
                Row(new KeyDef { Kind = KeyKind.Caps, Vk = VK.CAPITAL, Width = 1.75f }, C("ASDFGHJKL"), C(VK.OEM_1), C(VK.OEM_7), K(VK.RETURN, 2.25f)),
                Row(Mod(VK.LSHIFT, 2.25f), C("ZXCVBNM"), C(VK.OEM_COMMA), C(VK.OEM_PERIOD), C(VK.OEM_2), Mod(VK.LSHIFT, 1.75f), K(VK.UP)),
                Row(Mod(VK.LCONTROL, 1.25f), Mod(VK.LWIN, 1.25f), Mod(VK.LMENU, 1.25f), new KeyDef { Kind = KeyKind.Lang, Width = 1.25f },
                    K(VK.SPACE, 5), Special("settings"), Special("layout"), K(VK.LEFT), K(VK.DOWN), K(VK.RIGHT)));
            // PRIOR and NEXT are the Page Up and Page Down keys.
            case "nav": return Make(id,
                Row(K(VK.ESCAPE), K(VK.TAB), K(VK.SNAPSHOT), K(VK.BACK, 2)),
                Row(K(VK.INSERT), K(VK.HOME), K(VK.PRIOR), K(VK.RETURN, 2)),
                Row(K(VK.DELETE), K(VK.END), K(VK.NEXT), Special("settings"), Special("layout")),
                Row(K(VK.LEFT, 1.25f), K(VK.UP, 1.25f), K(VK.DOWN, 1.25f), K(VK.RIGHT, 1.25f)));
            // Offsets 0 to 11 from VK.F1 give F1 to F12, four to a row below the Escape row.
            case "fn": return Make(id,
                Row(K(VK.ESCAPE), K(VK.SNAPSHOT), Special("settings"), Special("layout")),
                Row(K(VK.F1), K(VK.F1 + 1), K(VK.F1 + 2), K(VK.F1 + 3)),
                Row(K(VK.F1 + 4), K(VK.F1 + 5), K(VK.F1 + 6), K(VK.F1 + 7)),
                Row(K(VK.F1 + 8), K(VK.F1 + 9), K(VK.F1 + 10), K(VK.F1 + 11)));
            // Media keys carry a Localizer caption key and are two widths wide, so the first row
            // spans eight widths.
            case "media": return Make(id,
                Row(Media(VK.MEDIA_PREV, "k.prev"), Media(VK.MEDIA_PLAY_PAUSE, "k.play"), Media(VK.MEDIA_NEXT, "k.next"), Media(VK.MEDIA_STOP, "k.stop")),
                Row(Media(VK.VOLUME_DOWN, "k.voldown"), Media(VK.VOLUME_MUTE, "k.mute"), Media(VK.VOLUME_UP, "k.volup"),
                    Special("settings"), Special("layout")));
            // Each symbol is a Text key typing that one character; the last row's five symbols
            // plus the two Special keys make seven, like the rows above.
            case "symbols": return Make(id,
                Row(Symbols("€£¥¢©®™")), Row(Symbols("°±×÷≈≠≤")), Row(Symbols("≥§№«»„“")), Row(Symbols("”–—…•"), Special("settings"), Special("layout")));
        }
        // A null id also ends here, since a switch on a null string matches no case.
        return null;
    }

    const ushort Decimal = 110;   // the keypad's decimal key

    static KeyboardDef Make(string id, params KeyDef[][] rows) { return new KeyboardDef { Id = id, Rows = rows }; }

    // A row from keys, arrays of keys, and strings of digits, each a Key on its own VK.
    static KeyDef[] Row(params object[] items) {
        List<KeyDef> r = new List<KeyDef>();
        foreach (object o in items) {
            // Each argument must be a KeyDef, a KeyDef[] or a string; any other type fails the
            // cast in the last branch.
            if (o is KeyDef) r.Add((KeyDef)o);
            else if (o is KeyDef[]) r.AddRange((KeyDef[])o);
            else foreach (char c in (string)o) r.Add(K(c));
        }
        return r.ToArray();
    }

    /// <summary>
    /// Calls such as K('0', 2) pass a char, which converts implicitly to ushort, so the VK is the
    /// character code, 48 for '0'.
    /// </summary>
    static KeyDef K(ushort vk, float width = 1) { return new KeyDef { Kind = KeyKind.Key, Vk = vk, Width = width }; }
    static KeyDef Media(ushort vk, string caption) { return new KeyDef { Kind = KeyKind.Key, Vk = vk, Caption = caption, Width = 2 }; }
    static KeyDef Mod(ushort vk, float width) { return new KeyDef { Kind = KeyKind.Mod, Vk = vk, Width = width }; }
    static KeyDef Special(string what, float width = 1) { return new KeyDef { Kind = KeyKind.Special, Text = what, Width = width }; }
    static KeyDef C(ushort vk, float width = 1) { return new KeyDef { Kind = KeyKind.Char, Vk = vk, Width = width }; }
    // Char keys for letters or digits, whose US VKs are their own character codes.
    static KeyDef[] C(string usKeys) { return System.Array.ConvertAll(usKeys.ToCharArray(), c => C((ushort)c)); }
    /// <summary>
    /// Text keys leave Vk at 0 and width at 1.
    /// </summary>
    static KeyDef T(string text) { return new KeyDef { Kind = KeyKind.Text, Text = text }; }
    // One Text key for each symbol.
    static KeyDef[] Symbols(string symbols) { return System.Array.ConvertAll(symbols.ToCharArray(), c => T(c.ToString())); }
}
