/* A stand-in for Windows' user32.dll, for running NumPad under Mono, which has none.
 * Built into libuser32.so beside NumPad.exe on non-Windows only. It knows two keyboard
 * layouts, US and Bulgarian phonetic, keeps the key state that SendInput was sent, and writes
 * each input event as one line to standard output, or appends it to the file named by
 * USER32_LOG: that is how a run here shows what the keyboard typed. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define HKL_US ((void *)(intptr_t)0x04090409)
#define HKL_BG ((void *)(intptr_t)0x04020402)

/* One key of the PC keyboard: its US virtual key, set-1 scan code, and the characters it
 * types in US (plain, shifted) and Bulgarian phonetic (plain; its shifted form is the upper
 * case, and 0 means the key types as in US). */
typedef struct { uint8_t vk, scan; uint16_t us, usShift, bg; } Key;
static const Key keys[] = {
    {0x08, 0x0E, 0, 0, 0}, {0x09, 0x0F, 0, 0, 0}, {0x0D, 0x1C, 0, 0, 0}, {0x1B, 0x01, 0, 0, 0},
    {0x20, 0x39, ' ', ' ', 0}, {0x14, 0x3A, 0, 0, 0}, {0x10, 0x2A, 0, 0, 0}, {0xA0, 0x2A, 0, 0, 0},
    {0xA1, 0x36, 0, 0, 0}, {0x11, 0x1D, 0, 0, 0}, {0xA2, 0x1D, 0, 0, 0}, {0x12, 0x38, 0, 0, 0},
    {0xA4, 0x38, 0, 0, 0}, {0x5B, 0x5B, 0, 0, 0},
    {'1', 0x02, '1', '!', 0}, {'2', 0x03, '2', '@', 0}, {'3', 0x04, '3', '#', 0}, {'4', 0x05, '4', '$', 0},
    {'5', 0x06, '5', '%', 0}, {'6', 0x07, '6', '^', 0}, {'7', 0x08, '7', '&', 0}, {'8', 0x09, '8', '*', 0},
    {'9', 0x0A, '9', '(', 0}, {'0', 0x0B, '0', ')', 0}, {0xBD, 0x0C, '-', '_', 0}, {0xBB, 0x0D, '=', '+', 0},
    {'Q', 0x10, 'q', 'Q', 0x44F}, {'W', 0x11, 'w', 'W', 0x432}, {'E', 0x12, 'e', 'E', 0x435},
    {'R', 0x13, 'r', 'R', 0x440}, {'T', 0x14, 't', 'T', 0x442}, {'Y', 0x15, 'y', 'Y', 0x44A},
    {'U', 0x16, 'u', 'U', 0x443}, {'I', 0x17, 'i', 'I', 0x438}, {'O', 0x18, 'o', 'O', 0x43E},
    {'P', 0x19, 'p', 'P', 0x43F}, {0xDB, 0x1A, '[', '{', 0x448}, {0xDD, 0x1B, ']', '}', 0x449},
    {'A', 0x1E, 'a', 'A', 0x430}, {'S', 0x1F, 's', 'S', 0x441}, {'D', 0x20, 'd', 'D', 0x434},
    {'F', 0x21, 'f', 'F', 0x444}, {'G', 0x22, 'g', 'G', 0x433}, {'H', 0x23, 'h', 'H', 0x445},
    {'J', 0x24, 'j', 'J', 0x439}, {'K', 0x25, 'k', 'K', 0x43A}, {'L', 0x26, 'l', 'L', 0x43B},
    {0xBA, 0x27, ';', ':', 0}, {0xDE, 0x28, '\'', '"', 0}, {0xC0, 0x29, '`', '~', 0x447},
    {0xDC, 0x2B, '\\', '|', 0x44E},
    {'Z', 0x2C, 'z', 'Z', 0x437}, {'X', 0x2D, 'x', 'X', 0x44C}, {'C', 0x2E, 'c', 'C', 0x446},
    {'V', 0x2F, 'v', 'V', 0x436}, {'B', 0x30, 'b', 'B', 0x431}, {'N', 0x31, 'n', 'N', 0x43D},
    {'M', 0x32, 'm', 'M', 0x43C}, {0xBC, 0x33, ',', '<', 0}, {0xBE, 0x34, '.', '>', 0}, {0xBF, 0x35, '/', '?', 0},
};
#define NKEYS (sizeof keys / sizeof keys[0])

static uint8_t state[256];   /* high bit: held down; low bit of 0x14: Caps Lock on */

static const Key *byVk(unsigned vk) {
    for (size_t i = 0; i < NKEYS; i++) if (keys[i].vk == vk) return &keys[i];
    return NULL;
}

int GetKeyboardLayoutList(int n, void **list) {
    if (n >= 2) { list[0] = HKL_US; list[1] = HKL_BG; }
    return 2;
}

void *LoadKeyboardLayout(const uint16_t *id, unsigned flags) {
    char s[9] = {0};
    for (int i = 0; i < 8 && id[i]; i++) s[i] = (char)id[i];
    return strcmp(s, "00000409") == 0 ? HKL_US : strcmp(s, "00000402") == 0 ? HKL_BG : NULL;
}

unsigned MapVirtualKeyEx(unsigned code, unsigned type, void *hkl) {
    for (size_t i = 0; i < NKEYS; i++) {
        if (type == 0 && keys[i].vk == code) return keys[i].scan;
        if (type == 1 && keys[i].scan == code) return keys[i].vk;
        if (type == 2 && keys[i].vk == code) return keys[i].us;
    }
    return 0;
}

int ToUnicodeEx(unsigned vk, unsigned scan, const uint8_t *st, uint16_t *buf, int n, unsigned flags, void *hkl) {
    const Key *k = byVk(vk);
    if (!k || !k->us || n < 1) return 0;
    int bg = hkl == HKL_BG && k->bg, shift = (st[0x10] & 0x80) != 0;
    if ((bg || (k->us >= 'a' && k->us <= 'z')) && (st[0x14] & 1)) shift = !shift;   /* Caps Lock turns only letters */
    uint16_t c = bg ? (uint16_t)(shift ? k->bg - 0x20 : k->bg) : shift ? k->usShift : k->us;
    buf[0] = c;
    if (n > 1) buf[1] = 0;
    return 1;
}

short VkKeyScanEx(unsigned ch, void *hkl) {
    ch &= 0xFFFF;
    for (size_t i = 0; i < NKEYS; i++) {
        if (keys[i].us && keys[i].us == ch) return keys[i].vk;
        if (keys[i].usShift && keys[i].usShift == ch && keys[i].us != ch) return (short)(keys[i].vk | 0x100);
    }
    return -1;
}

short GetKeyState(int vk) {
    return (short)((state[vk & 0xFF] & 0x80 ? 0x8000 : 0) | (state[vk & 0xFF] & 1));
}

intptr_t SendMessage(void *h, int msg, intptr_t w, const uint16_t *l) { return 0; }

static void logLine(const char *line) {
    const char *path = getenv("USER32_LOG");
    FILE *f = path && *path ? fopen(path, "a") : stdout;
    if (!f) return;
    fputs(line, f);
    fputc('\n', f);
    if (f == stdout) fflush(f); else fclose(f);
}

/* INPUT: a DWORD type, then the union, pointer-aligned; for a keyboard event the union starts
 * with wVk, wScan, dwFlags. */
typedef struct { uint32_t type; union { struct { uint16_t vk, scan; uint32_t flags; } ki; void *align; } u; } Input;

unsigned SendInput(unsigned count, const uint8_t *inputs, int cbSize) {
    for (unsigned i = 0; i < count; i++) {
        const Input *in = (const Input *)(inputs + (size_t)i * cbSize);
        if (in->type != 1) continue;   /* INPUT_KEYBOARD */
        int up = (in->u.ki.flags & 2) != 0;
        char line[64];
        if (in->u.ki.flags & 4) {   /* KEYEVENTF_UNICODE: wScan holds a UTF-16 unit */
            unsigned c = in->u.ki.scan;
            char u[4] = {0};
            if (c < 0x80) u[0] = (char)c;
            else if (c < 0x800) { u[0] = (char)(0xC0 | c >> 6); u[1] = (char)(0x80 | (c & 0x3F)); }
            else { u[0] = (char)(0xE0 | c >> 12); u[1] = (char)(0x80 | ((c >> 6) & 0x3F)); u[2] = (char)(0x80 | (c & 0x3F)); }
            snprintf(line, sizeof line, "SendInput char '%s' %s", u, up ? "up" : "down");
        } else {
            unsigned vk = in->u.ki.vk & 0xFF;
            if (!up && vk == 0x14 && !(state[vk] & 0x80)) state[vk] ^= 1;
            if (up) state[vk] &= 0x7F; else state[vk] |= 0x80;
            /* the left and right keys also set the generic Shift, Ctrl and Alt */
            if (vk >= 0xA0 && vk <= 0xA5) state[0x10 + (vk - 0xA0) / 2] = state[vk];
            snprintf(line, sizeof line, "SendInput key 0x%02X %s", vk, up ? "up" : "down");
        }
        logLine(line);
    }
    return count;
}
