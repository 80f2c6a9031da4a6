/*
 * Turns a virtual-key code and a modifier mask into readable text such as "Ctrl+Shift+A", and
 * holds a fixed list of {vk, mods} pairs. Combo writes the modifier prefixes and then asks Key for
 * the name of the key itself. Key tries an explicit table first, then numeric ranges, then the
 * character from the US layout, and finally the name from the Keys enum. Only the name for the
 * space key goes through Localizer; every other name is fixed text or built from the code.
 */
using System.Text;
using System.Windows.Forms;

static class KeyNames
{
    // {vk, mods}
    public static readonly int[][] PickList = new int[][] {
        new int[] {9,0}, new int[] {9,1}, new int[] {13,0}, new int[] {27,0}, new int[] {8,0}, new int[] {46,0}, new int[] {45,0},
        new int[] {32,0}, new int[] {36,0}, new int[] {35,0}, new int[] {33,0}, new int[] {34,0}, new int[] {37,0}, new int[] {39,0}, new int[] {38,0}, new int[] {40,0},
        new int[] {112,0}, new int[] {113,0}, new int[] {114,0}, new int[] {115,0}, new int[] {116,0}, new int[] {117,0}, new int[] {118,0}, new int[] {119,0}, new int[] {120,0}, new int[] {121,0}, new int[] {122,0}, new int[] {123,0},
        new int[] {107,0}, new int[] {109,0}, new int[] {106,0}, new int[] {111,0}, new int[] {110,0},
        new int[] {67,2}, new int[] {86,2}, new int[] {88,2}, new int[] {90,2}, new int[] {89,2}, new int[] {65,2}, new int[] {83,2}, new int[] {70,2}, new int[] {80,2}, new int[] {36,2}, new int[] {35,2}, new int[] {13,4}, new int[] {115,4},
    };

    /// <summary>
    /// Prefixes always come in the order Ctrl, Shift, Alt, Win, whatever order the bits were set
    /// in.
    /// </summary>
    public static string Combo(int vk, int mods)
    {
        // A zero or negative code means no key, so the text is empty even when modifier bits are
        // set.
        if (vk <= 0) return "";
        StringBuilder sb = new StringBuilder();
        if ((mods & Mods.Ctrl) != 0) sb.Append("Ctrl+");
        if ((mods & Mods.Shift) != 0) sb.Append("Shift+");
        if ((mods & Mods.Alt) != 0) sb.Append("Alt+");
        if ((mods & Mods.Win) != 0) sb.Append("Win+");
        sb.Append(Key(vk));
        return sb.ToString();
    }

    public static string Key(int vk)
    {
        // Codes listed here are handled before the range checks below. This is why 106 to 111 come
        // out as "Num *" and the like, and never reach the F-key range.
        switch (vk)
        {
            case 8: return "Backspace";
            case 9: return "Tab";
            case 12: return "Clear";
            case 13: return "Enter";
            case 19: return "Pause";
            case 20: return "Caps Lock";
            case 27: return "Esc";
            case 32: return Localizer.Translate("k.space");
            case 33: return "PgUp";
            case 34: return "PgDn";
            case 35: return "End";
            case 36: return "Home";
            case 37: return "←";
            case 38: return "↑";
            case 39: return "→";
            case 40: return "↓";
            case 44: return "PrtSc";
            case 45: return "Insert";
            case 46: return "Delete";
            case 91: case 92: return "Win";
            case 160: case 161: return "Shift";
            case 162: case 163: return "Ctrl";
            case 164: case 165: return "Alt";
            case 93: return "Menu";
            case 144: return "Num Lock";
            case 145: return "Scroll Lock";
            case 106: return "Num *";
            case 107: return "Num +";
            case 109: return "Num -";
            case 110: return "Num .";
            case 111: return "Num /";
            case 108: return "Num Separator";
        }
        // For 0 to 9 and A to Z, the virtual-key code equals the character code, so 65 gives "A".
        if ((vk >= 48 && vk <= 57) || (vk >= 65 && vk <= 90)) return ((char)vk).ToString();
        // Keypad digits start at 96, so 101 gives "Num 5".
        if (vk >= 96 && vk <= 105) return "Num " + (vk - 96);
        // 112 is F1, so 135 gives "F24".
        if (vk >= 112 && vk <= 135) return "F" + (vk - 111);
        // Other keys, such as punctuation, use the character they produce on the US layout. Only
        // characters above space count as printable.
        char ch = KeyLayouts.UsChar((ushort)vk);
        if (ch > ' ') return ch.ToString();
        // When no name was found, the Keys enum name is the last fallback.
        return ((Keys)vk).ToString();
    }
}
