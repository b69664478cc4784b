/*
 * Stand-in for the Windows profile functions GetPrivateProfileString and WritePrivateProfileString
 * (kernel32.dll), NOT Windows' kernel32. It exists so that clsIniFile (src/clsVariablen.cs), which calls
 *     [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
 *     int  GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
 *     [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
 *     long WritePrivateProfileString(string section, string key, string val, string filePath);
 * runs under Mono on Linux. Built as libkernel32.so next to the exe (see src/KassePelrivexOrdermanSol.csproj,
 * target BuildKernel32Stub); Mono maps DllImport("kernel32") to libkernel32.so in the assembly's folder.
 *
 * Strings: the C# side uses the default CharSet (Ansi); Mono on Linux marshals those strings as UTF-8 and
 * the StringBuilder as a UTF-8 buffer of (capacity + 1) bytes, so all strings here are UTF-8 and sizes are
 * in bytes. Windows' ANSI functions read and write the file in the ANSI code page (Windows-1252 here, the
 * encoding clsReadini.cs uses for orderman.ini), so:
 *   - a file that starts with a UTF-8 BOM, or is valid UTF-8 and contains non-ASCII bytes, is treated as
 *     UTF-8 and written back as UTF-8;
 *   - any other file (ASCII, Windows-1252, or a new file) is treated as Windows-1252: values are converted
 *     to UTF-8 when read and back to Windows-1252 when written ('?' for characters it cannot hold).
 *
 * Semantics (those of Windows that clsIniFile needs):
 *   - '\' in the file path is read as '/'. A relative path is relative to the current directory (Windows
 *     would use the Windows directory).
 *   - Section and key names are compared case-insensitively (ASCII and Latin-1 letters); blanks around
 *     names and values are ignored; the first matching section and key count. Lines before the first
 *     section belong to no section. A value enclosed in a matching pair of "..." or '...' loses the quotes.
 *   - GetPrivateProfileString: copies the value, or the default (NULL = "", trailing blanks removed) when
 *     the file, section or key is missing, into the buffer, cut to size-1 bytes (never inside a UTF-8
 *     character) and NUL-terminated; returns the number of bytes copied without the NUL. section == NULL
 *     lists all section names, key == NULL all keys of the section, each NUL-terminated with a final extra
 *     NUL (cut lists return size-2).
 *   - WritePrivateProfileString: replaces the key's line with "key=value" (keeping the key as the file
 *     spells it), or adds it after the last line of the section, or adds "[section]" and the key at the
 *     end of the file; creates the file if missing.
 *     key == NULL removes the whole section, value == NULL removes the key. Keeps the other lines and the
 *     file's line ends (CRLF for a new file). Returns nonzero on success, 0 on failure.
 *   - Calls in one process are serialised by a mutex.
 */

#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <pthread.h>

#define EXPORT __attribute__((visibility("default")))

static pthread_mutex_t profile_lock = PTHREAD_MUTEX_INITIALIZER;

/* ---------- Windows-1252 <-> UTF-8 ---------- */

/* Code points of 0x80..0x9F in Windows-1252; unassigned bytes map to the C1 control of the same value. */
static const unsigned short cp1252_high[32] = {
    0x20AC, 0x0081, 0x201A, 0x0192, 0x201E, 0x2026, 0x2020, 0x2021,
    0x02C6, 0x2030, 0x0160, 0x2039, 0x0152, 0x008D, 0x017D, 0x008F,
    0x0090, 0x2018, 0x2019, 0x201C, 0x201D, 0x2022, 0x2013, 0x2014,
    0x02DC, 0x2122, 0x0161, 0x203A, 0x0153, 0x009D, 0x017E, 0x0178
};

static size_t put_utf8(char *out, unsigned cp)
{
    if (cp < 0x80) { out[0] = (char)cp; return 1; }
    if (cp < 0x800) { out[0] = (char)(0xC0 | (cp >> 6)); out[1] = (char)(0x80 | (cp & 0x3F)); return 2; }
    if (cp < 0x10000) {
        out[0] = (char)(0xE0 | (cp >> 12)); out[1] = (char)(0x80 | ((cp >> 6) & 0x3F));
        out[2] = (char)(0x80 | (cp & 0x3F)); return 3;
    }
    out[0] = (char)(0xF0 | (cp >> 18)); out[1] = (char)(0x80 | ((cp >> 12) & 0x3F));
    out[2] = (char)(0x80 | ((cp >> 6) & 0x3F)); out[3] = (char)(0x80 | (cp & 0x3F)); return 4;
}

/* Decodes one UTF-8 character at s (s < end); returns its length (1 for an invalid byte, *cp = 0xFFFD
 * then), or 0 when not valid and strict. */
static size_t get_utf8(const unsigned char *s, const unsigned char *end, unsigned *cp, int strict)
{
    unsigned c = s[0], v;
    size_t n, i;
    if (c < 0x80) { *cp = c; return 1; }
    if (c >= 0xC2 && c <= 0xDF) { n = 2; v = c & 0x1F; }
    else if (c >= 0xE0 && c <= 0xEF) { n = 3; v = c & 0x0F; }
    else if (c >= 0xF0 && c <= 0xF4) { n = 4; v = c & 0x07; }
    else goto bad;
    if ((size_t)(end - s) < n) goto bad;
    for (i = 1; i < n; i++) {
        if ((s[i] & 0xC0) != 0x80) goto bad;
        v = (v << 6) | (s[i] & 0x3F);
    }
    if ((n == 3 && (v < 0x800 || (v >= 0xD800 && v <= 0xDFFF))) || (n == 4 && (v < 0x10000 || v > 0x10FFFF)))
        goto bad;
    *cp = v;
    return n;
bad:
    if (strict) return 0;
    *cp = 0xFFFD;
    return 1;
}

static int is_valid_utf8(const unsigned char *s, size_t len, int *has_non_ascii)
{
    const unsigned char *end = s + len;
    unsigned cp;
    *has_non_ascii = 0;
    while (s < end) {
        size_t n = get_utf8(s, end, &cp, 1);
        if (n == 0) return 0;
        if (n > 1) *has_non_ascii = 1;
        s += n;
    }
    return 1;
}

static char *cp1252_to_utf8(const unsigned char *s, size_t len, size_t *outlen)
{
    char *out = malloc(len * 3 + 1), *p = out;
    size_t i;
    if (!out) return NULL;
    for (i = 0; i < len; i++) {
        unsigned c = s[i];
        if (c >= 0x80 && c <= 0x9F) c = cp1252_high[c - 0x80];
        p += put_utf8(p, c);
    }
    *p = 0;
    *outlen = (size_t)(p - out);
    return out;
}

static char *utf8_to_cp1252(const char *s, size_t len, size_t *outlen)
{
    const unsigned char *u = (const unsigned char *)s, *end = u + len;
    char *out = malloc(len + 1), *p = out;
    if (!out) return NULL;
    while (u < end) {
        unsigned cp;
        int i, b = '?';
        u += get_utf8(u, end, &cp, 0);
        if (cp < 0x80 || (cp >= 0xA0 && cp <= 0xFF)) b = (int)cp;
        else for (i = 0; i < 32; i++) if (cp1252_high[i] == cp) { b = 0x80 + i; break; }
        *p++ = (char)b;
    }
    *p = 0;
    *outlen = (size_t)(p - out);
    return out;
}

/* ---------- case-insensitive compare ---------- */

static unsigned fold(unsigned cp)
{
    if (cp >= 'A' && cp <= 'Z') return cp + 32;
    if (cp >= 0xC0 && cp <= 0xDE && cp != 0xD7) return cp + 32;
    return cp;
}

/* Compares a (len alen) with the NUL-terminated b, ignoring case. */
static int names_equal(const char *a, size_t alen, const char *b)
{
    const unsigned char *pa = (const unsigned char *)a, *ea = pa + alen;
    const unsigned char *pb = (const unsigned char *)b, *eb = pb + strlen(b);
    while (pa < ea && pb < eb) {
        unsigned ca, cb;
        pa += get_utf8(pa, ea, &ca, 0);
        pb += get_utf8(pb, eb, &cb, 0);
        if (fold(ca) != fold(cb)) return 0;
    }
    return pa == ea && pb == eb;
}

/* ---------- the file as lines ---------- */

typedef struct {
    char **lines;      /* UTF-8, without line end */
    size_t count, cap;
    int utf8;          /* write back as UTF-8 (else Windows-1252) */
    int bom;           /* had a UTF-8 BOM */
    int crlf;          /* line end */
    int exists;
} profile_file;

static int add_line(profile_file *f, size_t at, const char *s, size_t len)
{
    char *copy;
    if (f->count == f->cap) {
        size_t ncap = f->cap ? f->cap * 2 : 32;
        char **nl = realloc(f->lines, ncap * sizeof(char *));
        if (!nl) return 0;
        f->lines = nl;
        f->cap = ncap;
    }
    copy = malloc(len + 1);
    if (!copy) return 0;
    memcpy(copy, s, len);
    copy[len] = 0;
    memmove(f->lines + at + 1, f->lines + at, (f->count - at) * sizeof(char *));
    f->lines[at] = copy;
    f->count++;
    return 1;
}

static void remove_line(profile_file *f, size_t at)
{
    free(f->lines[at]);
    memmove(f->lines + at, f->lines + at + 1, (f->count - at - 1) * sizeof(char *));
    f->count--;
}

static void free_file(profile_file *f)
{
    size_t i;
    for (i = 0; i < f->count; i++) free(f->lines[i]);
    free(f->lines);
    memset(f, 0, sizeof(*f));
}

static char *unix_path(const char *path)
{
    char *p = strdup(path), *q;
    if (!p) return NULL;
    for (q = p; *q; q++) if (*q == '\\') *q = '/';
    return p;
}

/* Reads the file into lines. Returns 0 only on a memory error; a missing file gives no lines. */
static int load_file(const char *path, profile_file *f)
{
    char *upath, *text = NULL, *conv = NULL;
    unsigned char *raw = NULL;
    size_t len = 0, start, i, tlen;
    FILE *fp;
    int non_ascii;

    memset(f, 0, sizeof(*f));
    f->crlf = 1;
    f->utf8 = 0;
    upath = unix_path(path);
    if (!upath) return 0;
    fp = fopen(upath, "rb");
    free(upath);
    if (!fp) return 1;
    f->exists = 1;
    {
        size_t cap = 4096, n;
        raw = malloc(cap);
        if (!raw) { fclose(fp); return 0; }
        while ((n = fread(raw + len, 1, cap - len, fp)) > 0) {
            len += n;
            if (len == cap) {
                unsigned char *nr = realloc(raw, cap * 2);
                if (!nr) { free(raw); fclose(fp); return 0; }
                raw = nr;
                cap *= 2;
            }
        }
    }
    fclose(fp);

    text = (char *)raw;
    tlen = len;
    if (len >= 3 && raw[0] == 0xEF && raw[1] == 0xBB && raw[2] == 0xBF) {
        f->bom = 1;
        f->utf8 = 1;
        text += 3;
        tlen -= 3;
    } else if (is_valid_utf8(raw, len, &non_ascii) && non_ascii) {
        f->utf8 = 1;
    } else {
        conv = cp1252_to_utf8(raw, len, &tlen);
        if (!conv) { free(raw); return 0; }
        text = conv;
    }

    /* line end style: that of the first line end */
    for (i = 0; i < tlen; i++) {
        if (text[i] == '\n') { f->crlf = (i > 0 && text[i - 1] == '\r'); break; }
    }

    start = 0;
    for (i = 0; i <= tlen; i++) {
        if (i == tlen || text[i] == '\n') {
            size_t end = i;
            if (i == tlen && start == tlen) break;   /* no last line after a final line end */
            if (end > start && text[end - 1] == '\r') end--;
            if (!add_line(f, f->count, text + start, end - start)) { free(raw); free(conv); free_file(f); return 0; }
            start = i + 1;
        }
    }
    free(raw);
    free(conv);
    return 1;
}

static int save_file(const char *path, profile_file *f)
{
    char *upath, *buf, *out;
    size_t total = 0, i, pos = 0, outlen;
    const char *eol = f->crlf ? "\r\n" : "\n";
    size_t eollen = strlen(eol);
    FILE *fp;
    int ok;

    for (i = 0; i < f->count; i++) total += strlen(f->lines[i]) + eollen;
    buf = malloc(total + 1);
    if (!buf) return 0;
    for (i = 0; i < f->count; i++) {
        size_t l = strlen(f->lines[i]);
        memcpy(buf + pos, f->lines[i], l);
        pos += l;
        memcpy(buf + pos, eol, eollen);
        pos += eollen;
    }
    buf[pos] = 0;
    if (f->utf8) {
        out = buf;
        outlen = pos;
    } else {
        out = utf8_to_cp1252(buf, pos, &outlen);
        free(buf);
        if (!out) return 0;
    }

    upath = unix_path(path);
    if (!upath) { free(out); return 0; }
    fp = fopen(upath, "wb");
    free(upath);
    if (!fp) { free(out); return 0; }
    ok = 1;
    if (f->bom && fwrite("\xEF\xBB\xBF", 1, 3, fp) != 3) ok = 0;
    if (ok && outlen > 0 && fwrite(out, 1, outlen, fp) != outlen) ok = 0;
    if (fclose(fp) != 0) ok = 0;
    free(out);
    return ok;
}

/* ---------- line parsing ---------- */

static int is_blank(char c) { return c == ' ' || c == '\t'; }

/* Trims blanks: sets *s and *len to the trimmed part of s[0..len). */
static void trim(const char **s, size_t *len)
{
    while (*len > 0 && is_blank(**s)) { (*s)++; (*len)--; }
    while (*len > 0 && is_blank((*s)[*len - 1])) (*len)--;
}

/* If the line is a section header, gives its name and returns 1. */
static int section_name(const char *line, const char **name, size_t *len)
{
    const char *p = line, *close;
    while (is_blank(*p)) p++;
    if (*p != '[') return 0;
    p++;
    close = strchr(p, ']');
    *name = p;
    *len = close ? (size_t)(close - p) : strlen(p);
    trim(name, len);
    return 1;
}

/* Splits a key line into key and value (value NULL when there is no '='). Returns 0 for an empty line. */
static int key_value(const char *line, const char **key, size_t *klen, const char **val, size_t *vlen)
{
    const char *eq = strchr(line, '=');
    *key = line;
    *klen = eq ? (size_t)(eq - line) : strlen(line);
    trim(key, klen);
    if (eq) {
        *val = eq + 1;
        *vlen = strlen(eq + 1);
        trim(val, vlen);
    } else {
        *val = NULL;
        *vlen = 0;
    }
    return *klen > 0 || eq != NULL;
}

/* Index of the first header line of the section, or (size_t)-1. */
static size_t find_section(profile_file *f, const char *section)
{
    size_t i;
    for (i = 0; i < f->count; i++) {
        const char *n;
        size_t l;
        if (section_name(f->lines[i], &n, &l) && names_equal(n, l, section)) return i;
    }
    return (size_t)-1;
}

/* End (exclusive) of the section whose header is at line hdr. */
static size_t section_end(profile_file *f, size_t hdr)
{
    size_t i;
    const char *n;
    size_t l;
    for (i = hdr + 1; i < f->count; i++)
        if (section_name(f->lines[i], &n, &l)) break;
    return i;
}

static size_t find_key(profile_file *f, size_t hdr, const char *key)
{
    size_t i, end = section_end(f, hdr);
    for (i = hdr + 1; i < end; i++) {
        const char *k, *v;
        size_t kl, vl;
        if (key_value(f->lines[i], &k, &kl, &v, &vl) && names_equal(k, kl, key)) return i;
    }
    return (size_t)-1;
}

/* Length of the longest prefix of s[0..len) that fits max bytes without cutting a UTF-8 character. */
static size_t utf8_cut(const char *s, size_t len, size_t max)
{
    if (len <= max) return len;
    len = max;
    while (len > 0 && (((unsigned char)s[len]) & 0xC0) == 0x80) len--;
    return len;
}

/* Appends name + NUL to a list buffer; returns 0 when it does not fit. */
static int list_add(char *buf, size_t size, size_t *pos, const char *name, size_t len)
{
    /* room needed: the name, its NUL, and the list's final NUL */
    if (*pos + len + 2 > size) {
        size_t room = size - *pos;   /* >= 2 is kept for the two closing NULs */
        size_t take = room >= 2 ? utf8_cut(name, len, room - 2) : 0;
        memcpy(buf + *pos, name, take);
        *pos += take;
        return 0;
    }
    memcpy(buf + *pos, name, len);
    *pos += len;
    buf[(*pos)++] = 0;
    return 1;
}

static int list_finish(char *buf, size_t size, size_t pos, int complete)
{
    if (complete) {
        buf[pos] = 0;                /* the list's final NUL; not counted */
        return (int)pos;
    }
    /* cut list: ends with two NULs, returns size - 2 (size >= 2 here) */
    memset(buf + pos, 0, size - pos);
    return (int)(size - 2);
}

/* ---------- exported functions ---------- */

EXPORT int GetPrivateProfileString(const char *section, const char *key, const char *def,
                                   char *retval, int size, const char *file)
{
    profile_file f;
    const char *src;
    size_t srclen, n;
    char *quoted = NULL;

    if (retval == NULL || size <= 0) return 0;
    retval[0] = 0;
    if (file == NULL) file = "win.ini";

    pthread_mutex_lock(&profile_lock);
    if (!load_file(file, &f)) { pthread_mutex_unlock(&profile_lock); return 0; }

    if (section == NULL || key == NULL) {
        size_t pos = 0, i, hdr;
        int complete = 1;
        if (size < 2) { free_file(&f); pthread_mutex_unlock(&profile_lock); return 0; }
        if (section == NULL) {
            for (i = 0; i < f.count && complete; i++) {
                const char *nm;
                size_t l;
                if (section_name(f.lines[i], &nm, &l)) complete = list_add(retval, (size_t)size, &pos, nm, l);
            }
        } else if ((hdr = find_section(&f, section)) != (size_t)-1) {
            size_t end = section_end(&f, hdr);
            for (i = hdr + 1; i < end && complete; i++) {
                const char *k, *v;
                size_t kl, vl;
                if (key_value(f.lines[i], &k, &kl, &v, &vl) && kl > 0)
                    complete = list_add(retval, (size_t)size, &pos, k, kl);
            }
        } else {
            /* missing section: the default, like a missing key */
            free_file(&f);
            pthread_mutex_unlock(&profile_lock);
            goto use_default;
        }
        n = (size_t)list_finish(retval, (size_t)size, pos, complete);
        free_file(&f);
        pthread_mutex_unlock(&profile_lock);
        return (int)n;
    }

    {
        size_t hdr = find_section(&f, section), line;
        if (hdr != (size_t)-1 && (line = find_key(&f, hdr, key)) != (size_t)-1) {
            const char *k, *v;
            size_t kl, vl;
            key_value(f.lines[line], &k, &kl, &v, &vl);
            if (v == NULL) { v = ""; vl = 0; }
            if (vl >= 2 && (v[0] == '"' || v[0] == '\'') && v[vl - 1] == v[0]) { v++; vl -= 2; }
            quoted = malloc(vl + 1);
            if (quoted) { memcpy(quoted, v, vl); quoted[vl] = 0; }
            free_file(&f);
            pthread_mutex_unlock(&profile_lock);
            if (!quoted) return 0;
            n = utf8_cut(quoted, vl, (size_t)size - 1);
            memcpy(retval, quoted, n);
            retval[n] = 0;
            free(quoted);
            return (int)n;
        }
    }
    free_file(&f);
    pthread_mutex_unlock(&profile_lock);

use_default:
    src = def ? def : "";
    srclen = strlen(src);
    while (srclen > 0 && src[srclen - 1] == ' ') srclen--;
    n = utf8_cut(src, srclen, (size_t)size - 1);
    memcpy(retval, src, n);
    retval[n] = 0;
    return (int)n;
}

/* The C# declaration returns long (64 bit), so the result is 64 bit here too. */
EXPORT int64_t WritePrivateProfileString(const char *section, const char *key, const char *value,
                                         const char *file)
{
    profile_file f;
    size_t hdr;
    int ok = 1;

    if (section == NULL) return (key == NULL && value == NULL) ? 1 : 0;   /* all NULL: "flush", nothing to do */
    if (file == NULL) file = "win.ini";

    pthread_mutex_lock(&profile_lock);
    if (!load_file(file, &f)) { pthread_mutex_unlock(&profile_lock); return 0; }

    hdr = find_section(&f, section);
    if (key == NULL) {
        /* remove the whole section */
        if (hdr != (size_t)-1) {
            size_t end = section_end(&f, hdr);
            while (end > hdr) remove_line(&f, --end);
            ok = save_file(file, &f);
        }
    } else if (value == NULL) {
        /* remove the key */
        size_t line;
        if (hdr != (size_t)-1 && (line = find_key(&f, hdr, key)) != (size_t)-1) {
            remove_line(&f, line);
            ok = save_file(file, &f);
        }
    } else {
        size_t klen = strlen(key), vlen = strlen(value);
        char *entry = malloc(klen + vlen + 2);
        if (!entry) ok = 0;
        else {
            size_t line;
            memcpy(entry, key, klen);
            entry[klen] = '=';
            memcpy(entry + klen + 1, value, vlen + 1);
            if (hdr != (size_t)-1 && (line = find_key(&f, hdr, key)) != (size_t)-1) {
                /* keep the key as the file spells it (other readers may compare case-sensitively) */
                const char *k, *v;
                size_t kl, vl;
                char *repl;
                key_value(f.lines[line], &k, &kl, &v, &vl);
                repl = malloc(kl + vlen + 2);
                if (!repl) ok = 0;
                else {
                    memcpy(repl, k, kl);
                    repl[kl] = '=';
                    memcpy(repl + kl + 1, value, vlen + 1);
                    free(f.lines[line]);
                    f.lines[line] = repl;
                }
            } else if (hdr != (size_t)-1) {
                /* after the section's last non-empty line */
                size_t end = section_end(&f, hdr);
                while (end > hdr + 1 && f.lines[end - 1][strspn(f.lines[end - 1], " \t")] == 0) end--;
                ok = add_line(&f, end, entry, strlen(entry));
            } else {
                size_t slen = strlen(section);
                char *h = malloc(slen + 3);
                if (!h) ok = 0;
                else {
                    h[0] = '[';
                    memcpy(h + 1, section, slen);
                    h[slen + 1] = ']';
                    h[slen + 2] = 0;
                    ok = add_line(&f, f.count, h, strlen(h)) && add_line(&f, f.count, entry, strlen(entry));
                    free(h);
                }
            }
            free(entry);
            if (ok) ok = save_file(file, &f);
        }
    }
    free_file(&f);
    pthread_mutex_unlock(&profile_lock);
    return ok ? 1 : 0;
}

/* The same functions under their Windows ANSI names, for callers that spell them so. */
EXPORT int GetPrivateProfileStringA(const char *section, const char *key, const char *def,
                                    char *retval, int size, const char *file)
{
    return GetPrivateProfileString(section, key, def, retval, size, file);
}

EXPORT int64_t WritePrivateProfileStringA(const char *section, const char *key, const char *value,
                                          const char *file)
{
    return WritePrivateProfileString(section, key, value, file);
}
