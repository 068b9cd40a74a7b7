/*
 * Stand-in for gdi32.dll on Linux, built into libgdi32.so beside each assembly that calls it
 * (EvteTo.CustomControls.dll.config maps gdi32.dll to it, since Mono maps that name to
 * libgdiplus). With no native window there is no device context: handles are zero, nothing is
 * drawn and clip boxes are empty.
 */
#include <stdint.h>
#include <string.h>

typedef struct { int32_t left, top, right, bottom; } RECT;

#define ERROR 0

int32_t GetClipBox(void *hDC, RECT *lpRect)
{
    memset(lpRect, 0, sizeof(RECT));
    return ERROR;
}

int32_t DeleteObject(void *hObject)
{
    return 0;
}

void *CreateCompatibleDC(void *hDC)
{
    return 0;
}

void *CreateCompatibleBitmap(void *hDC, int32_t nWidth, int32_t nHeight)
{
    return 0;
}

void *SelectObject(void *hDC, void *hObject)
{
    return 0;
}

int32_t BitBlt(void *hdcDest, int32_t xDest, int32_t yDest, int32_t nWidth, int32_t nHeight,
               void *hdcSrc, int32_t xSrc, int32_t ySrc, uint32_t dwRop)
{
    return 0;
}

int32_t DeleteDC(void *hDC)
{
    return 0;
}
