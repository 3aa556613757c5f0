/* Stand-in for the Windows INI functions of kernel32 that AcsLanguage calls through DllImport
 * (GetPrivateProfileString, GetPrivateProfileSection, GetPrivateProfileSectionNames, WritePrivateProfileString).
 * Built as libkernel32.so so the first-commit code runs unchanged on Mono. Strings come in as UTF-16
 * (CharSet.Unicode); INI files are read and written as UTF-8. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <strings.h>

typedef uint16_t wchar16;

static char *to_utf8(const wchar16 *s)
{
    if (!s) return NULL;
    size_t n = 0; while (s[n]) n++;
    char *out = malloc(n * 4 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) { c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00); }
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | (c >> 6); *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | (c >> 12); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | (c >> 18); *p++ = 0x80 | ((c >> 12) & 0x3F); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

/* writes UTF-8 text s as UTF-16 into out (room for max units), returns units written */
static int put_utf16(const char *s, wchar16 *out, int max)
{
    const unsigned char *p = (const unsigned char *)s;
    int n = 0;
    while (*p && n < max) {
        uint32_t c;
        if (*p < 0x80) c = *p++;
        else if ((*p & 0xE0) == 0xC0) { c = ((p[0] & 0x1F) << 6) | (p[1] & 0x3F); p += 2; }
        else if ((*p & 0xF0) == 0xE0) { c = ((p[0] & 0x0F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F); p += 3; }
        else { c = ((p[0] & 0x07) << 18) | ((p[1] & 0x3F) << 12) | ((p[2] & 0x3F) << 6) | (p[3] & 0x3F); p += 4; }
        if (c >= 0x10000) {
            if (n + 1 >= max) break;
            c -= 0x10000; out[n++] = 0xD800 + (c >> 10); out[n++] = 0xDC00 + (c & 0x3FF);
        } else out[n++] = c;
    }
    return n;
}

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END); long len = ftell(f); fseek(f, 0, SEEK_SET);
    char *buf = malloc(len + 1);
    len = fread(buf, 1, len, f); buf[len] = 0; fclose(f);
    if (len >= 3 && (unsigned char)buf[0] == 0xEF && (unsigned char)buf[1] == 0xBB && (unsigned char)buf[2] == 0xBF)
        memmove(buf, buf + 3, len - 2);
    return buf;
}

static char *trim(char *s)
{
    while (*s == ' ' || *s == '\t') s++;
    char *e = s + strlen(s);
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n')) *--e = 0;
    return s;
}

/* calls fn for each line: section name (NULL before the first), key, value (key NULL for section lines) */
typedef int (*line_fn)(const char *section, const char *key, const char *value, void *ctx);
static void each_line(char *text, line_fn fn, void *ctx)
{
    char *section = NULL, *save = NULL;
    for (char *line = strtok_r(text, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        char *t = trim(line);
        if (*t == 0 || *t == ';') continue;
        if (*t == '[') {
            char *e = strchr(t, ']');
            if (e) *e = 0;
            section = t + 1;
            if (fn(section, NULL, NULL, ctx)) return;
            continue;
        }
        char *eq = strchr(t, '=');
        if (!eq) continue;
        *eq = 0;
        if (fn(section, trim(t), trim(eq + 1), ctx)) return;
    }
}

struct find { const char *section, *key; char *found; };
static int find_fn(const char *section, const char *key, const char *value, void *ctx)
{
    struct find *f = ctx;
    if (key && section && !strcasecmp(section, f->section) && !strcasecmp(key, f->key)) { f->found = strdup(value); return 1; }
    return 0;
}

int GetPrivateProfileString(const wchar16 *section, const wchar16 *key, const wchar16 *def, wchar16 *ret, int size, const wchar16 *file)
{
    char *s = to_utf8(section), *k = to_utf8(key), *d = to_utf8(def), *path = to_utf8(file);
    char *text = read_file(path);
    struct find f = { s, k, NULL };
    if (text && s && k) each_line(text, find_fn, &f);
    const char *value = f.found ? f.found : (d ? d : "");
    int n = size > 0 ? put_utf16(value, ret, size - 1) : 0;
    if (size > 0) ret[n] = 0;
    free(s); free(k); free(d); free(path); free(text); free(f.found);
    return n;
}

struct sect { const char *section; wchar16 *out; int max, n; };
static int sect_fn(const char *section, const char *key, const char *value, void *ctx)
{
    struct sect *c = ctx;
    if (!key || !section || strcasecmp(section, c->section)) return 0;
    size_t len = strlen(key) + strlen(value) + 2;
    char *entry = malloc(len);
    snprintf(entry, len, "%s=%s", key, value);
    c->n += put_utf16(entry, c->out + c->n, c->max - c->n - 2);
    c->out[c->n++] = 0;
    free(entry);
    return c->n >= c->max - 2;
}

/* key=value pairs of one section, each ended by a null, the list ended by a second null (UTF-16) */
int GetPrivateProfileSection(const wchar16 *section, wchar16 *buffer, int size, const wchar16 *file)
{
    char *s = to_utf8(section), *path = to_utf8(file);
    char *text = read_file(path);
    struct sect c = { s, buffer, size, 0 };
    if (size >= 2) {
        if (text && s) each_line(text, sect_fn, &c);
        buffer[c.n] = 0;
    }
    free(s); free(path); free(text);
    return c.n;
}

struct names { char *out; unsigned max, n; };
static int names_fn(const char *section, const char *key, const char *value, void *ctx)
{
    struct names *c = ctx;
    if (key) return 0;
    size_t len = strlen(section) + 1;
    if (c->n + len + 1 > c->max) return 1;
    memcpy(c->out + c->n, section, len);
    c->n += len;
    return 0;
}

/* section names, each ended by a null; the caller reads them with Marshal.PtrToStringAuto, which is UTF-8 on Mono */
unsigned GetPrivateProfileSectionNames(char *buffer, unsigned size, const wchar16 *file)
{
    char *path = to_utf8(file);
    char *text = read_file(path);
    struct names c = { buffer, size, 0 };
    if (text) each_line(text, names_fn, &c);
    if (c.n < size) buffer[c.n] = 0;
    free(path); free(text);
    return c.n;
}

/* sets key=value in a section, adding the section or the key where absent */
long WritePrivateProfileString(const wchar16 *section, const wchar16 *key, const wchar16 *value, const wchar16 *file)
{
    char *s = to_utf8(section), *k = to_utf8(key), *v = to_utf8(value), *path = to_utf8(file);
    char *text = read_file(path);
    if (!text) text = strdup("");
    size_t cap = strlen(text) + strlen(s) + (k ? strlen(k) : 0) + (v ? strlen(v) : 0) + 16;
    char *out = calloc(cap, 1), *save = NULL;
    int in = 0, done = 0;
    char *copy = strdup(text);
    for (char *line = strtok_r(copy, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        char *t = trim(strcpy(malloc(strlen(line) + 1), line)), *start = t;
        if (*t == '[') {
            if (in && !done && k && v) { strcat(out, k); strcat(out, "="); strcat(out, v); strcat(out, "\n"); done = 1; }
            char *e = strchr(t, ']'); if (e) *e = 0;
            in = !strcasecmp(t + 1, s);
        } else if (in && k) {
            char *eq = strchr(t, '=');
            if (eq) { *eq = 0; if (!strcasecmp(trim(t), k)) { if (!done && v) { strcat(out, k); strcat(out, "="); strcat(out, v); strcat(out, "\n"); } done = 1; free(start); continue; } }
        }
        free(start);
        strcat(out, line); strcat(out, "\n");
    }
    if (!done && k && v) {
        if (!in) { strcat(out, "["); strcat(out, s); strcat(out, "]\n"); }
        strcat(out, k); strcat(out, "="); strcat(out, v); strcat(out, "\n");
    }
    FILE *f = fopen(path, "wb");
    int ok = f != NULL;
    if (f) { fputs(out, f); fclose(f); }
    free(s); free(k); free(v); free(path); free(text); free(copy); free(out);
    return ok;
}
