/*
 * Stand-in for user32.dll on Linux, built into libuser32.so beside each assembly that calls it.
 * Mono's Windows Forms has no native windows, so every function answers as Windows does for a
 * handle that is no native window: zero handles, empty rectangles, nothing sent or drawn. System
 * metrics give the standard sizes, and a header's order queries give the columns in their own
 * order.
 */
#include <stdint.h>
#include <string.h>

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } POINT;

#define SM_CXVSCROLL 2
#define SM_CYHSCROLL 3
#define HDM_GETITEMRECT 0x1207
#define HDM_ORDERTOINDEX 0x120F
#define HDM_GETORDERARRAY 0x1211

intptr_t SendMessage(void *hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    int32_t i, count = (int32_t)wParam;

    switch (msg) {
    case HDM_GETITEMRECT:
        memset((RECT *)lParam, 0, sizeof(RECT));
        return 0;
    case HDM_ORDERTOINDEX:
        return count;
    case HDM_GETORDERARRAY:
        for (i = 0; i < count; i++)
            ((int32_t *)lParam)[i] = i;
        return 1;
    default:
        return 0;
    }
}

int32_t PostMessage(void *hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    return 0;
}

int32_t InvalidateRect(void *hWnd, const RECT *lpRect, int32_t bErase)
{
    return 0;
}

int32_t SetWindowPos(void *hWnd, void *hWndInsertAfter, int32_t x, int32_t y, int32_t cx, int32_t cy,
                     uint32_t uFlags)
{
    return 0;
}

int32_t GetClientRect(void *hWnd, RECT *lpRect)
{
    memset(lpRect, 0, sizeof(RECT));
    return 0;
}

int32_t ScreenToClient(void *hWnd, POINT *lpPoint)
{
    return 0;
}

void *GetDC(void *hWnd)
{
    return 0;
}

int32_t ReleaseDC(void *hWnd, void *hDC)
{
    return 0;
}

void *GetForegroundWindow(void)
{
    return 0;
}

int32_t GetSystemMetrics(int32_t nIndex)
{
    switch (nIndex) {
    case SM_CXVSCROLL:
    case SM_CYHSCROLL:
        return 17;
    default:
        return 0;
    }
}

void *CreateWindowEx(uint32_t dwExStyle, const char *lpClassName, const char *lpWindowName, uint32_t dwStyle,
                     int32_t x, int32_t y, int32_t nWidth, int32_t nHeight, void *hWndParent, void *hMenu,
                     void *hInstance, void *lpParam)
{
    return 0;
}

int32_t DestroyWindow(void *hWnd)
{
    return 0;
}
