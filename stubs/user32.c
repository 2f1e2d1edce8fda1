/* Stand-in for the Windows user32 window calls the game makes (FindWindow, SetWindowPos,
 * SetWindowText, SetWindowTextW). It keeps one window with a title and a rectangle, and prints
 * one line to standard output for each change. Built as libuser32.dll.so, the name .NET on Linux
 * probes for "user32.dll". */
#include <stdio.h>
#include <string.h>
#include <stdint.h>

static char title[1024];
static int has_title, win_x, win_y, win_w, win_h;
#define WINDOW ((void *)1)

void *FindWindow(const char *class_name, const char *window_name)
{
    (void)class_name;
    if (window_name == NULL)
        return NULL;
    if (!has_title) {
        /* The first lookup names the window. */
        snprintf(title, sizeof title, "%s", window_name);
        has_title = 1;
    }
    return strcmp(title, window_name) == 0 ? WINDOW : NULL;
}

int SetWindowPos(void *hwnd, int insert_after, int x, int y, int cx, int cy, int flags)
{
    (void)insert_after;
    if (hwnd != WINDOW)
        return 0;
    win_x = x;
    win_y = y;
    if (!(flags & 1)) {
        win_w = cx;
        win_h = cy;
    }
    printf("user32: window at %d,%d size %dx%d\n", win_x, win_y, win_w, win_h);
    fflush(stdout);
    return 1;
}

/* The text arrives as UTF-16; it is kept as UTF-8. */
int SetWindowText(void *hwnd, const uint16_t *text)
{
    size_t n = 0;
    if (hwnd != WINDOW || text == NULL)
        return 0;
    for (; *text && n + 4 < sizeof title; text++) {
        uint32_t c = *text;
        if (c >= 0xD800 && c < 0xDC00 && text[1] >= 0xDC00 && text[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++text - 0xDC00);
        if (c < 0x80) {
            title[n++] = (char)c;
        } else if (c < 0x800) {
            title[n++] = (char)(0xC0 | c >> 6);
            title[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            title[n++] = (char)(0xE0 | c >> 12);
            title[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            title[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            title[n++] = (char)(0xF0 | c >> 18);
            title[n++] = (char)(0x80 | (c >> 12 & 0x3F));
            title[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            title[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    title[n] = 0;
    has_title = 1;
    printf("user32: window title \"%s\"\n", title);
    fflush(stdout);
    return 1;
}

int SetWindowTextW(void *hwnd, const uint16_t *text)
{
    return SetWindowText(hwnd, text);
}
