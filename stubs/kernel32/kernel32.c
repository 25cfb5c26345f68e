/*
 * Stand-in for the two kernel32.dll calls the launcher makes (FreeConsole, OutputDebugStringW).
 * Mono maps every kernel32.dll import to the process itself, so this library is loaded into the
 * process with LD_PRELOAD (see README). The debug text goes to standard error.
 */
#include <stdint.h>
#include <stdio.h>

unsigned int FreeConsole(void)
{
    return 1;
}

void OutputDebugStringW(const uint16_t *text)
{
    /* UTF-16 to UTF-8, surrogate pairs included. */
    for (; text != NULL && *text != 0; text++) {
        uint32_t c = *text;
        if (c >= 0xD800 && c < 0xDC00 && text[1] >= 0xDC00 && text[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++text - 0xDC00);
        if (c < 0x80)
            fputc((int)c, stderr);
        else if (c < 0x800)
            fprintf(stderr, "%c%c", 0xC0 | (c >> 6), 0x80 | (c & 0x3F));
        else if (c < 0x10000)
            fprintf(stderr, "%c%c%c", 0xE0 | (c >> 12), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
        else
            fprintf(stderr, "%c%c%c%c", 0xF0 | (c >> 18), 0x80 | ((c >> 12) & 0x3F), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
    }
    fputc('\n', stderr);
}
