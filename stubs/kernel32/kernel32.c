/*
 * Stand-in for the Windows profile functions GetPrivateProfileString and WritePrivateProfileString
 * (kernel32.dll), NOT Windows' kernel32: the two functions clsIniFile (src/clsVariablen.cs) imports with
 * [DllImport("kernel32")], built as libkernel32.so next to the exe so that it runs under Mono on Linux.
 * Strings and the file pass through as bytes. Section and key names compare case-insensitively, blanks
 * around names and values are ignored, '\' in the path reads as '/'.
 */

#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *unix_path(const char *file)
{
    char *path = strdup(file), *p;
    for (p = path; *p; p++) if (*p == '\\') *p = '/';
    return path;
}

/* The whole file, NUL-terminated, or NULL when it cannot be opened. */
static char *read_file(const char *path, long *len)
{
    FILE *f = fopen(path, "rb");
    char *text;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    *len = ftell(f);
    rewind(f);
    text = malloc(*len + 1);
    *len = (long)fread(text, 1, *len, f);
    text[*len] = 0;
    fclose(f);
    return text;
}

static void trim(const char **s, const char **e)
{
    while (*s < *e && isspace((unsigned char)**s)) (*s)++;
    while (*e > *s && isspace((unsigned char)(*e)[-1])) (*e)--;
}

/* The line [s, e): 1 = "[name]", 2 = "name=value", 0 = anything else. */
static int parse(const char *s, const char *e, const char **n, const char **ne, const char **v, const char **ve)
{
    const char *p;
    trim(&s, &e);
    if (s < e && *s == '[') {
        for (p = s + 1; p < e && *p != ']'; p++) ;
        *n = s + 1; *ne = p;
        trim(n, ne);
        return 1;
    }
    for (p = s; p < e && *p != '='; p++) ;
    if (p == e) return 0;
    *n = s; *ne = p; *v = p + 1; *ve = e;
    trim(n, ne);
    trim(v, ve);
    return 2;
}

static int same(const char *s, const char *e, const char *name)
{
    size_t len = strlen(name);
    return (size_t)(e - s) == len && strncasecmp(s, name, len) == 0;
}

/* Copies the key's value, or def when the file, section or key is missing, cut to size-1 bytes;
 * returns the number of bytes copied. */
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size,
                            const char *file)
{
    char *path = unix_path(file);
    long len = 0;
    char *text = read_file(path, &len);
    const char *p, *le, *next, *n, *ne, *v = def ? def : "", *ve = v + strlen(v), *fv, *fve;
    int in = 0, t, count;

    for (p = text; text && p < text + len; p = next) {
        le = memchr(p, '\n', text + len - p);
        next = le ? le + 1 : text + len;
        t = parse(p, next, &n, &ne, &fv, &fve);
        if (t == 1) in = same(n, ne, section);
        else if (t == 2 && in && same(n, ne, key)) { v = fv; ve = fve; break; }
    }
    count = (int)(ve - v) < size - 1 ? (int)(ve - v) : size - 1;
    memcpy(ret, v, count);
    ret[count] = 0;
    free(text);
    free(path);
    return count;
}

/* Sets key=value in the section (adding the key, the section, the file as needed); a NULL key removes
 * the section, a NULL value the key. Returns 1 on success, 0 on failure. */
long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    char *path = unix_path(file);
    long len = 0;
    char *text = read_file(path, &len);
    const char *p, *le, *next, *end, *n, *ne, *v, *ve;
    int in = 0, done = 0, t, ok;
    FILE *f;

    if (!text && (!key || !value)) { free(path); return 1; }   /* nothing to remove */
    if (!text) text = calloc(1, 1);
    end = text + len;
    f = fopen(path, "wb");
    free(path);
    if (!f) { free(text); return 0; }
    for (p = text; p < end; p = next) {
        le = memchr(p, '\n', end - p);
        next = le ? le + 1 : end;
        t = parse(p, next, &n, &ne, &v, &ve);
        if (t == 1) {
            if (in && key && value && !done) { fprintf(f, "%s=%s\r\n", key, value); done = 1; }
            in = same(n, ne, section);
        }
        if (in && !key) continue;
        if (in && t == 2 && !done && same(n, ne, key)) {
            if (value) fprintf(f, "%s=%s\r\n", key, value);
            done = 1;
            continue;
        }
        fwrite(p, 1, next - p, f);
    }
    if (key && value && !done) {
        if (len > 0 && end[-1] != '\n') fputs("\r\n", f);
        if (!in) fprintf(f, "[%s]\r\n", section);
        fprintf(f, "%s=%s\r\n", key, value);
    }
    ok = fclose(f) == 0;
    free(text);
    return ok;
}
