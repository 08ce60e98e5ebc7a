/*
 * Stand-in for Windows' kernel32.dll under Mono on Linux: only the three calls that
 * StorageScanner makes (FindFirstFileExW, FindNextFileW, FindClose), done for real with
 * opendir/readdir/lstat, so its folder walk can be tested. The tests' build compiles it and
 * maps kernel32.dll to it (DiagHubv2.exe.config in this folder). It is not part of DiagHub.
 */
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef uint16_t wchar16;

/* WIN32_FIND_DATAW, as StorageScanner declares it. */
typedef struct {
    uint32_t attributes;
    uint32_t times[6];
    uint32_t size_high, size_low;
    uint32_t reserved0, reserved1;
    wchar16 file_name[260];
    wchar16 alternate_name[14];
} find_data;

typedef struct {
    DIR *dir;
    char path[4096];
} find_handle;

#define ATTR_DIRECTORY 0x10
#define ATTR_NORMAL 0x80
#define ATTR_REPARSE_POINT 0x400
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_NO_MORE_FILES 18

/* UTF-16 search pattern such as \\?\/tmp/x\sub\* to the UTF-8 folder /tmp/x/sub. */
static void pattern_to_folder(const wchar16 *in, char *out, size_t cap)
{
    size_t n = 0;
    if (in[0] == '\\' && in[1] == '\\' && in[2] == '?' && in[3] == '\\') in += 4;
    for (; *in && n + 4 < cap; in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (in[1] - 0xDC00);
            in++;
        }
        if (c == '\\') c = '/';
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = 0xC0 | (c >> 6); out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | (c >> 12); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | (c >> 18); out[n++] = 0x80 | ((c >> 12) & 0x3F); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
    if (n >= 2 && out[n - 1] == '*' && out[n - 2] == '/') out[n - 2] = 0;
}

static void name_to_utf16(const char *in, wchar16 *out, size_t cap)
{
    const unsigned char *s = (const unsigned char *)in;
    size_t n = 0;
    while (*s && n + 2 < cap) {
        uint32_t c = *s++;
        if (c >= 0xF0) { c = ((c & 0x07) << 18) | ((s[0] & 0x3F) << 12) | ((s[1] & 0x3F) << 6) | (s[2] & 0x3F); s += 3; }
        else if (c >= 0xE0) { c = ((c & 0x0F) << 12) | ((s[0] & 0x3F) << 6) | (s[1] & 0x3F); s += 2; }
        else if (c >= 0xC0) { c = ((c & 0x1F) << 6) | (s[0] & 0x3F); s += 1; }
        if (c >= 0x10000) { c -= 0x10000; out[n++] = 0xD800 + (c >> 10); out[n++] = 0xDC00 + (c & 0x3FF); }
        else out[n++] = (wchar16)c;
    }
    out[n] = 0;
}

/* Fills data with the next entry; 0 when the folder has no more. */
static int next_entry(find_handle *h, find_data *data)
{
    struct dirent *e = readdir(h->dir);
    if (!e) { errno = ERROR_NO_MORE_FILES; return 0; }
    char full[8192];
    struct stat st;
    memset(data, 0, sizeof *data);
    snprintf(full, sizeof full, "%s/%s", h->path, e->d_name);
    if (lstat(full, &st) == 0) {
        if (S_ISLNK(st.st_mode)) data->attributes |= ATTR_REPARSE_POINT;
        if (S_ISDIR(st.st_mode)) data->attributes |= ATTR_DIRECTORY;
        else {
            data->size_high = (uint32_t)((uint64_t)st.st_size >> 32);
            data->size_low = (uint32_t)st.st_size;
        }
    }
    if (!data->attributes) data->attributes = ATTR_NORMAL;
    name_to_utf16(e->d_name, data->file_name, 260);
    return 1;
}

void *FindFirstFileExW(const wchar16 *pattern, int level, find_data *data, int op, void *filter, int flags)
{
    (void)level; (void)op; (void)filter; (void)flags;
    find_handle *h = calloc(1, sizeof *h);
    pattern_to_folder(pattern, h->path, sizeof h->path);
    h->dir = opendir(h->path);
    if (!h->dir) {
        int err = errno;
        free(h);
        errno = err == EACCES ? ERROR_ACCESS_DENIED : ERROR_PATH_NOT_FOUND;
        return (void *)(intptr_t)-1;
    }
    next_entry(h, data);
    return h;
}

int FindNextFileW(void *handle, find_data *data)
{
    return next_entry((find_handle *)handle, data);
}

int FindClose(void *handle)
{
    find_handle *h = handle;
    closedir(h->dir);
    free(h);
    return 1;
}
