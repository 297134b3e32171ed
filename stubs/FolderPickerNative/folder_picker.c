/* Stand-in of the Windows shell calls Mn_FolderPicker makes (shell32 SHBrowseForFolder / SHGetPathFromIDListW,
 * user32 SendMessageW, ole32 CoTaskMemFree): the "dialog" answers with the folder written in
 * FolderPickerAnswer.txt beside this library by the host's part; an empty file accepts the folder preselected
 * through BFFM_SETSELECTIONW; no file is a cancel. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_PATH 260
#define BFFM_INITIALIZED 1
#define BFFM_SETSELECTIONW 0x0467

typedef uint16_t wchar16;
typedef int (*BrowseCallbackProc)(void *hwnd, unsigned msg, void *lParam, void *lpData);

typedef struct {
    void *hwndOwner;
    void *pidlRoot;
    wchar16 *pszDisplayName;
    const wchar16 *lpszTitle;
    unsigned ulFlags;
    BrowseCallbackProc lpfn;
    void *lParam;
    int iImage;
} BROWSEINFOW;

/* The open dialog: its selection, which the callback may preset. */
typedef struct { wchar16 selection[MAX_PATH]; } Dialog;

/* An ID list here is just the chosen path, allocated for the caller to free with CoTaskMemFree. */
typedef struct { wchar16 path[MAX_PATH]; } IdList;

static size_t utf8_to_utf16(const char *s, wchar16 *out, size_t cap)
{
    size_t n = 0;
    const unsigned char *p = (const unsigned char *)s;
    while (*p && n + 2 < cap) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- && (*p & 0xC0) == 0x80) c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; out[n++] = 0xD800 | (c >> 10); c = 0xDC00 | (c & 0x3FF); }
        out[n++] = (wchar16)c;
    }
    out[n] = 0;
    return n;
}

/* Reads the answer file beside this library: 1 with the line read (maybe empty), 0 when there is none. */
static int read_answer(char *line, size_t cap)
{
    Dl_info info;
    char file[4096];
    if (!dladdr((void *)read_answer, &info) || !info.dli_fname) return 0;
    const char *slash = strrchr(info.dli_fname, '/');
    int dir = slash ? (int)(slash - info.dli_fname) : 0;
    snprintf(file, sizeof file, "%.*s%sFolderPickerAnswer.txt", dir, info.dli_fname, slash ? "/" : "");
    FILE *f = fopen(file, "r");
    if (!f) return 0;
    if (!fgets(line, (int)cap, f)) line[0] = 0;
    fclose(f);
    line[strcspn(line, "\r\n")] = 0;
    return 1;
}

void *SHBrowseForFolder(BROWSEINFOW *bi)
{
    Dialog dialog = { { 0 } };
    char answer[4096];
    if (bi->lpfn) bi->lpfn(&dialog, BFFM_INITIALIZED, NULL, bi->lParam);
    if (!read_answer(answer, sizeof answer)) return NULL;

    IdList *pidl = calloc(1, sizeof *pidl);
    if (answer[0]) utf8_to_utf16(answer, pidl->path, MAX_PATH);
    else memcpy(pidl->path, dialog.selection, sizeof pidl->path);
    if (!pidl->path[0]) { free(pidl); return NULL; }
    return pidl;
}

int SHGetPathFromIDListW(void *pidl, wchar16 *pszPath)
{
    const wchar16 *path = ((IdList *)pidl)->path;
    size_t n = 0;
    while ((pszPath[n] = path[n]) != 0) n++;
    return 1;
}

intptr_t SendMessageW(void *hWnd, int msg, intptr_t wParam, const wchar16 *lParam)
{
    Dialog *dialog = hWnd;
    size_t n = 0;
    if (msg != BFFM_SETSELECTIONW || !wParam || !lParam) return 0;
    while (lParam[n] && n + 1 < MAX_PATH) { dialog->selection[n] = lParam[n]; n++; }
    dialog->selection[n] = 0;
    return 1;
}

void CoTaskMemFree(void *pv)
{
    free(pv);
}
