/*
 * Stand-in for Windows' INI-file functions in kernel32 (GetPrivateProfileStringW and
 * GetPrivateProfileIntW), which ScanResult reaches through WinApi and which Linux lacks. Built by
 * the test project's build with the machine's C compiler and loaded by the tests in place of
 * kernel32, so that ScanResult reads a real file here; Windows keeps kernel32.
 * It parses the file for real: [sections] and key=value lines, names matched without regard to
 * case, blanks around names and values dropped, a value's enclosing double quotes dropped, lines
 * starting with ';' skipped. The file is UTF-16LE when it starts with that byte order mark, else
 * UTF-8 (this system's ANSI code page). Strings cross the call as UTF-16, as .NET passes them.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t wchar16;

/* UTF-16 to a new UTF-8 string. */
static char *to_utf8(const wchar16 *s, size_t n)
{
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        }
        if (c < 0x80) {
            *p++ = (char)c;
        } else if (c < 0x800) {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        } else {
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

static size_t wlen(const wchar16 *s)
{
    size_t n = 0;
    while (s[n]) {
        n++;
    }
    return n;
}

/* UTF-8 into at most cap - 1 UTF-16 units and a NUL; returns the units written. */
static uint32_t to_utf16(const char *s, wchar16 *out, uint32_t cap)
{
    uint32_t n = 0;
    const unsigned char *p = (const unsigned char *)s;
    if (cap == 0) {
        return 0;
    }
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more == 3 ? 0x07 : more == 2 ? 0x0F : more == 1 ? 0x1F : 0x7F;
        while (more-- > 0 && (*p & 0xC0) == 0x80) {
            c = (c << 6) | (*p++ & 0x3F);
        }
        if (c >= 0x10000) {
            if (n + 2 > cap - 1) {
                break;
            }
            out[n++] = (wchar16)(0xD800 + ((c - 0x10000) >> 10));
            out[n++] = (wchar16)(0xDC00 + ((c - 0x10000) & 0x3FF));
        } else {
            if (n + 1 > cap - 1) {
                break;
            }
            out[n++] = (wchar16)c;
        }
    }
    out[n] = 0;
    return n;
}

/* The whole file as UTF-8, or NULL when it can't be read. */
static char *read_file(const wchar16 *path)
{
    char *name = to_utf8(path, wlen(path));
    FILE *f = fopen(name, "rb");
    free(name);
    if (!f) {
        return NULL;
    }
    fseek(f, 0, SEEK_END);
    long len = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *data = malloc((size_t)len + 2);
    size_t got = fread(data, 1, (size_t)len, f);
    fclose(f);
    data[got] = data[got + 1] = 0;
    if (got >= 2 && data[0] == 0xFF && data[1] == 0xFE) {
        size_t units = (got - 2) / 2;
        wchar16 *w = malloc((units + 1) * sizeof(wchar16));
        for (size_t i = 0; i < units; i++) {
            w[i] = (wchar16)(data[2 + 2 * i] | (data[3 + 2 * i] << 8));
        }
        char *text = to_utf8(w, units);
        free(w);
        free(data);
        return text;
    }
    if (got >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) {
        memmove(data, data + 3, got - 2);
    }
    return (char *)data;
}

/* Cuts the blanks off both ends, in place. */
static char *trim(char *s)
{
    while (*s == ' ' || *s == '\t') {
        s++;
    }
    char *end = s + strlen(s);
    while (end > s && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r')) {
        *--end = 0;
    }
    return s;
}

/* The value of key in section, as a new string, or NULL when either is absent. */
static char *find_value(const wchar16 *section, const wchar16 *key, const wchar16 *path)
{
    char *text = read_file(path);
    if (!text) {
        return NULL;
    }
    char *want_section = to_utf8(section, wlen(section));
    char *want_key = to_utf8(key, wlen(key));
    char *found = NULL;
    int in_section = 0;
    for (char *line = strtok(text, "\n"); line && !found; line = strtok(NULL, "\n")) {
        line = trim(line);
        if (*line == ';' || *line == 0) {
            continue;
        }
        if (*line == '[') {
            char *close = strchr(line, ']');
            if (close) {
                *close = 0;
            }
            in_section = strcasecmp(trim(line + 1), want_section) == 0;
            continue;
        }
        char *eq = strchr(line, '=');
        if (!in_section || !eq) {
            continue;
        }
        *eq = 0;
        if (strcasecmp(trim(line), want_key) == 0) {
            char *value = trim(eq + 1);
            size_t n = strlen(value);
            if (n >= 2 && value[0] == '"' && value[n - 1] == '"') {
                value[n - 1] = 0;
                value++;
            }
            found = strdup(value);
        }
    }
    free(want_section);
    free(want_key);
    free(text);
    return found;
}

uint32_t GetPrivateProfileStringW(const wchar16 *lpAppName, const wchar16 *lpKeyName, const wchar16 *lpDefault,
                                  wchar16 *lpReturnedString, uint32_t nSize, const wchar16 *lpFileName)
{
    char *value = find_value(lpAppName, lpKeyName, lpFileName);
    if (!value) {
        value = lpDefault ? to_utf8(lpDefault, wlen(lpDefault)) : strdup("");
    }
    uint32_t n = to_utf16(value, lpReturnedString, nSize);
    free(value);
    return n;
}

uint32_t GetPrivateProfileIntW(const wchar16 *lpAppName, const wchar16 *lpKeyName, int nDefault, const wchar16 *lpFileName)
{
    char *value = find_value(lpAppName, lpKeyName, lpFileName);
    if (!value) {
        return (uint32_t)nDefault;
    }
    uint32_t n = (uint32_t)strtol(value, NULL, 10);
    free(value);
    return n;
}
