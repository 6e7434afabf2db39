/* Stand-in for the three kernel32.dll file-search calls that RestoreManager makes (FindFirstFileEx,
 * FindNextFile, FindClose), which do not exist on Linux. Mono maps kernel32.dll to this library
 * through CaoSQLExternalTriggerDispatcher.dll.config. The pattern's '*' and '?' match without
 * regard to case, as on Windows. Handles are small numbers; -1 means nothing matched. */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct { uint32_t low, high; } FILETIME;

/* Mono marshals the struct's CharSet.Auto strings as one-byte strings. */
typedef struct {
    uint32_t attributes;
    FILETIME creation, access, write;
    uint32_t size_high, size_low, reserved0, reserved1;
    char name[260];
    char alternate[14];
} FIND_DATA;

typedef struct { DIR *dir; char path[4096]; char pattern[1024]; } SEARCH;

#define MAX_SEARCHES 64
static SEARCH *searches[MAX_SEARCHES + 1];

static int match(const char *p, const char *s)
{
    for (; *p; p++, s++) {
        if (*p == '*') {
            for (;; s++) {
                if (match(p + 1, s)) return 1;
                if (!*s) return 0;
            }
        }
        if (!*s || (*p != '?' && tolower((unsigned char)*p) != tolower((unsigned char)*s))) return 0;
    }
    return !*s;
}

static FILETIME to_filetime(int64_t sec, int64_t nsec)
{
    uint64_t ticks = (uint64_t)(sec + 11644473600LL) * 10000000ULL + (uint64_t)(nsec / 100);
    FILETIME ft = { (uint32_t)ticks, (uint32_t)(ticks >> 32) };
    return ft;
}

/* Fills data with the next entry that matches; returns 0 when there is none. */
static int next(SEARCH *search, FIND_DATA *data)
{
    struct dirent *entry;
    while ((entry = readdir(search->dir)) != NULL) {
        if (!strcmp(entry->d_name, ".") || !strcmp(entry->d_name, "..") || !match(search->pattern, entry->d_name))
            continue;
        char full[8192];
        snprintf(full, sizeof full, "%s/%s", search->path, entry->d_name);
        struct statx st;
        if (statx(AT_FDCWD, full, 0, STATX_BASIC_STATS | STATX_BTIME, &st) != 0)
            continue;
        memset(data, 0, sizeof *data);
        data->attributes = S_ISDIR(st.stx_mode) ? 16 : 128;
        struct statx_timestamp born = (st.stx_mask & STATX_BTIME) ? st.stx_btime : st.stx_mtime;
        data->creation = to_filetime(born.tv_sec, born.tv_nsec);
        data->access = to_filetime(st.stx_atime.tv_sec, st.stx_atime.tv_nsec);
        data->write = to_filetime(st.stx_mtime.tv_sec, st.stx_mtime.tv_nsec);
        data->size_high = (uint32_t)(st.stx_size >> 32);
        data->size_low = (uint32_t)st.stx_size;
        strncpy(data->name, entry->d_name, sizeof data->name - 1);
        return 1;
    }
    return 0;
}

intptr_t FindFirstFileEx(const uint16_t *fileName, int infoLevel, FIND_DATA *data, int searchOp, void *filter, int flags)
{
    char path[4096];
    size_t n = 0;
    /* UTF-16 to UTF-8; backslashes become slashes. */
    for (; *fileName && n < sizeof path - 5; fileName++) {
        uint32_t c = *fileName;
        if (c >= 0xD800 && c < 0xDC00 && fileName[1] >= 0xDC00 && fileName[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++fileName - 0xDC00);
        if (c == '\\') c = '/';
        if (c < 0x80) path[n++] = (char)c;
        else if (c < 0x800) { path[n++] = 0xC0 | (c >> 6); path[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { path[n++] = 0xE0 | (c >> 12); path[n++] = 0x80 | ((c >> 6) & 0x3F); path[n++] = 0x80 | (c & 0x3F); }
        else { path[n++] = 0xF0 | (c >> 18); path[n++] = 0x80 | ((c >> 12) & 0x3F); path[n++] = 0x80 | ((c >> 6) & 0x3F); path[n++] = 0x80 | (c & 0x3F); }
    }
    path[n] = 0;

    int slot = 1;
    while (slot <= MAX_SEARCHES && searches[slot]) slot++;
    if (slot > MAX_SEARCHES) return -1;

    SEARCH *search = calloc(1, sizeof *search);
    char *slash = strrchr(path, '/');
    if (slash) {
        *slash = 0;
        strncpy(search->path, slash == path ? "/" : path, sizeof search->path - 1);
        strncpy(search->pattern, slash + 1, sizeof search->pattern - 1);
    } else {
        strcpy(search->path, ".");
        strncpy(search->pattern, path, sizeof search->pattern - 1);
    }
    search->dir = opendir(search->path);
    if (!search->dir || !next(search, data)) {
        if (search->dir) closedir(search->dir);
        free(search);
        return -1;
    }
    searches[slot] = search;
    return slot;
}

int FindNextFile(intptr_t handle, FIND_DATA *data)
{
    if (handle < 1 || handle > MAX_SEARCHES || !searches[handle]) return 0;
    return next(searches[handle], data);
}

int FindClose(intptr_t handle)
{
    if (handle < 1 || handle > MAX_SEARCHES || !searches[handle]) return 0;
    closedir(searches[handle]->dir);
    free(searches[handle]);
    searches[handle] = NULL;
    return 1;
}
