/*
 * Stand-in for Windows' Setupapi.dll: only SetupIterateCabinetW, over libmspack.
 * Mono finds DllImport("Setupapi.dll") as libSetupapi.so in the assembly's folder.
 * Strings crossing the boundary are UTF-16, as with CharSet.Unicode.
 *
 * Build (from the repository root):
 *   gcc -shared -fPIC -o bin/libSetupapi.so stubs/setupapi/Setupapi.c -lmspack
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <mspack.h>

#define SPFILENOTIFY_FILEINCABINET 0x11
#define SPFILENOTIFY_FILEEXTRACTED 0x13

#define FILEOP_ABORT 0
#define FILEOP_DOIT 1
#define FILEOP_SKIP 2

typedef unsigned int (*cab_callback)(void *context, unsigned int notification, uintptr_t param1, uintptr_t param2);

/* Natural layout: the managed side reads it as FILE_IN_CABINET_INFO_PACK8 (same offsets as PACK1). */
typedef struct {
    uint16_t *NameInCabinet;
    unsigned int FileSize;
    unsigned int Win32Error;
    uint16_t DosDate;
    uint16_t DosTime;
    uint16_t DosAttribs;
    uint16_t FullTargetName[260];
} FILE_IN_CABINET_INFO;

/* Sent with SPFILENOTIFY_FILEEXTRACTED. */
typedef struct {
    const uint16_t *Target;
    const uint16_t *Source;
    unsigned int Win32Error;
    unsigned int Flags;
} FILEPATHS;

/* UTF-16 to a new UTF-8 string. */
static char *utf16_to_utf8(const uint16_t *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            *o++ = c;
        } else if (c < 0x800) {
            *o++ = 0xC0 | c >> 6;
            *o++ = 0x80 | (c & 0x3F);
        } else if (c < 0x10000) {
            *o++ = 0xE0 | c >> 12;
            *o++ = 0x80 | (c >> 6 & 0x3F);
            *o++ = 0x80 | (c & 0x3F);
        } else {
            *o++ = 0xF0 | c >> 18;
            *o++ = 0x80 | (c >> 12 & 0x3F);
            *o++ = 0x80 | (c >> 6 & 0x3F);
            *o++ = 0x80 | (c & 0x3F);
        }
    }
    *o = 0;
    return out;
}

/* A cabinet name (UTF-8, or Latin-1 when utf8 is 0) to a new UTF-16 string. */
static uint16_t *name_to_utf16(const char *name, int utf8)
{
    const unsigned char *s = (const unsigned char *)name;
    uint16_t *out = malloc((strlen(name) + 1) * sizeof(uint16_t)), *o = out;
    while (*s) {
        uint32_t c = *s++;
        if (utf8 && c >= 0xC0) {
            int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : 1;
            c &= 0x3F >> more;
            while (more-- && (*s & 0xC0) == 0x80)
                c = c << 6 | (*s++ & 0x3F);
        }
        if (c >= 0x10000) {
            c -= 0x10000;
            *o++ = 0xD800 + (c >> 10);
            c = 0xDC00 + (c & 0x3FF);
        }
        *o++ = c;
    }
    *o = 0;
    return out;
}

/* A UTF-16 path to a new UTF-8 one; a backslash separates folders, as on Windows. */
static char *to_path(const uint16_t *s)
{
    char *path = utf16_to_utf8(s), *p;
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    return path;
}

unsigned int SetupIterateCabinetW(const uint16_t *cabFile, unsigned int reserved, cab_callback callback, void *context)
{
    struct mscab_decompressor *cabd = mspack_create_cab_decompressor(NULL);
    struct mscabd_cabinet *cab;
    struct mscabd_file *f;
    char *path = to_path(cabFile);
    unsigned int ok = 0;

    if (cabd && (cab = cabd->open(cabd, path))) {
        ok = 1;
        for (f = cab->files; f && ok; f = f->next) {
            FILE_IN_CABINET_INFO info;
            memset(&info, 0, sizeof info);
            info.NameInCabinet = name_to_utf16(f->filename, f->attribs & MSCAB_ATTRIB_UTF_NAME);
            info.FileSize = f->length;
            info.DosDate = (f->date_y - 1980) << 9 | f->date_m << 5 | f->date_d;
            info.DosTime = f->time_h << 11 | f->time_m << 5 | f->time_s / 2;
            info.DosAttribs = f->attribs & ~(MSCAB_ATTRIB_EXEC | MSCAB_ATTRIB_UTF_NAME);

            unsigned int op = callback(context, SPFILENOTIFY_FILEINCABINET, (uintptr_t)&info, (uintptr_t)cabFile);
            if (op == FILEOP_DOIT) {
                char *target = to_path(info.FullTargetName);
                if (cabd->extract(cabd, f, target) != MSPACK_ERR_OK) {
                    ok = 0;
                } else {
                    FILEPATHS paths = { info.FullTargetName, cabFile, 0, 0 };
                    ok = callback(context, SPFILENOTIFY_FILEEXTRACTED, (uintptr_t)&paths, 0) == 0;
                }
                free(target);
            } else if (op != FILEOP_SKIP) {
                ok = 0; /* FILEOP_ABORT */
            }
            free(info.NameInCabinet);
        }
        cabd->close(cabd, cab);
    }
    if (cabd)
        mspack_destroy_cab_decompressor(cabd);
    free(path);
    return ok;
}
