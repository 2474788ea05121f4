/* Stand-in for the two Win32 private-profile calls of kernel32 that IniSettings makes,
   GetPrivateProfileString and WritePrivateProfileString with UTF-16 strings (CharSet.Unicode).
   They read and write the [section] and key=value lines of a real INI file, kept as UTF-8: a missing
   key gives the default; writing a key replaces it, or appends it to its section, creating the section.
   Built with gcc into libkernel32.so by Stubs.csproj, so that [DllImport("kernel32")] finds it. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t utf16;

static char *to_utf8(const utf16 *s)
{
    size_t n = 0;
    while (s && s[n])
        n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            *p++ = (char)c;
        } else if (c < 0x800) {
            *p++ = (char)(0xC0 | c >> 6);
            *p++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *p++ = (char)(0xE0 | c >> 12);
            *p++ = (char)(0x80 | (c >> 6 & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        } else {
            *p++ = (char)(0xF0 | c >> 18);
            *p++ = (char)(0x80 | (c >> 12 & 0x3F));
            *p++ = (char)(0x80 | (c >> 6 & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

/* Copies the UTF-8 text into out as UTF-16, at most size - 1 units and a terminating zero. */
static int to_utf16(const char *s, size_t len, utf16 *out, int size)
{
    int n = 0;
    if (size <= 0)
        return 0;
    for (size_t i = 0; i < len;) {
        uint32_t c = (unsigned char)s[i];
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= 0x7F >> extra;
        for (int k = 1; k <= extra && i + k < len; k++)
            c = c << 6 | (s[i + k] & 0x3F);
        i += 1 + extra;
        if (n + (c >= 0x10000 ? 2 : 1) > size - 1)
            break;
        if (c >= 0x10000) {
            c -= 0x10000;
            out[n++] = (utf16)(0xD800 | c >> 10);
            out[n++] = (utf16)(0xDC00 | (c & 0x3FF));
        } else {
            out[n++] = (utf16)c;
        }
    }
    out[n] = 0;
    return n;
}

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return calloc(1, 1);
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = malloc(size + 1);
    size = (long)fread(text, 1, size, f);
    text[size] = 0;
    fclose(f);
    return text;
}

static void trim(const char **a, const char **b)
{
    while (*a < *b && strchr(" \t\r", **a))
        (*a)++;
    while (*b > *a && strchr(" \t\r", (*b)[-1]))
        (*b)--;
}

static int same(const char *a, const char *b, const char *name)
{
    return (size_t)(b - a) == strlen(name) && strncasecmp(a, name, b - a) == 0;
}

struct found {
    const char *value, *value_end; /* the key's value */
    const char *line, *line_end;   /* the key's whole line */
    const char *section_end;       /* just after the section's last line */
};

/* 1: the key is in the section; 0: only the section is there; -1: neither. */
static int find(const char *text, const char *section, const char *key, struct found *f)
{
    int in_section = 0, result = -1;
    for (const char *line = text; *line;) {
        const char *end = strchr(line, '\n');
        if (!end)
            end = line + strlen(line);
        const char *next = *end ? end + 1 : end, *a = line, *b = end;
        trim(&a, &b);
        const char *mark = memchr(a, *a == '[' ? ']' : '=', b - a);
        if (a < b && *a == '[') {
            in_section = mark && same(a + 1, mark, section);
            if (in_section)
                result = 0;
        } else if (in_section && mark) {
            const char *key_end = mark;
            trim(&a, &key_end);
            if (same(a, key_end, key)) {
                f->value = mark + 1;
                f->value_end = b;
                trim(&f->value, &f->value_end);
                f->line = line;
                f->line_end = next;
                return 1;
            }
        }
        if (in_section)
            f->section_end = next;
        line = next;
    }
    return result;
}

int GetPrivateProfileString(const utf16 *section, const utf16 *key, const utf16 *default_value,
                            utf16 *value, int size, const utf16 *file)
{
    char *s = to_utf8(section), *k = to_utf8(key), *d = to_utf8(default_value), *path = to_utf8(file);
    char *text = read_file(path);
    struct found f;
    int n = find(text, s, k, &f) == 1 ? to_utf16(f.value, f.value_end - f.value, value, size)
                                      : to_utf16(d, strlen(d), value, size);
    free(s), free(k), free(d), free(path), free(text);
    return n;
}

long WritePrivateProfileString(const utf16 *section, const utf16 *key, const utf16 *value, const utf16 *file)
{
    char *s = to_utf8(section), *k = to_utf8(key), *v = to_utf8(value), *path = to_utf8(file);
    char *text = read_file(path);
    struct found f;
    int where = find(text, s, k, &f);
    /* Keeps text up to cut, writes the key (after a new section header where needed), then the rest. */
    const char *cut = where == 1 ? f.line : where == 0 ? f.section_end : text + strlen(text);
    const char *rest = where == 1 ? f.line_end : cut;
    FILE *out = fopen(path, "wb");
    if (out) {
        fwrite(text, 1, cut - text, out);
        if (cut > text && cut[-1] != '\n')
            fputc('\n', out);
        if (where < 0)
            fprintf(out, "[%s]\n", s);
        fprintf(out, "%s=%s\n", k, v);
        fputs(rest, out);
        fclose(out);
    }
    free(s), free(k), free(v), free(path), free(text);
    return out != NULL;
}
