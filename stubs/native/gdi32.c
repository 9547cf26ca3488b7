/* Stand-in for the Windows GDI (gdi32.dll), a renderer that can't be had here: it hands out pen
 * handles and writes each Polyline's pen and vertices as one line to standard output. */
#include <stdio.h>

typedef struct { int x, y; } POINTAPI;
#define MAX_PENS 1024
static struct { int width, color; } pens[MAX_PENS];
static int next_pen = 0, selected = 0, rop2 = 13;

int CreatePen(int style, int width, int color)
{
    int pen = next_pen % (MAX_PENS - 1) + 1;
    next_pen = pen;
    pens[pen].width = width;
    pens[pen].color = color;
    return pen;
}

int SelectObject(int hdc, int object) { int previous = selected; selected = object; return previous; }
int SetROP2(int hdc, int mode) { int previous = rop2; rop2 = mode; return previous; }
int DeleteObject(int object) { return 1; }
int GetDeviceCaps(int hdc, int index) { return index == 88 ? 96 : 0; }

int Polyline(int hdc, const POINTAPI *points, int count)
{
    int i, pen = selected > 0 && selected < MAX_PENS ? selected : 0;
    printf("Polyline width=%d color=%06X", pens[pen].width, pens[pen].color);
    for (i = 0; i < count; i++) printf(" (%d,%d)", points[i].x, points[i].y);
    printf("\n");
    fflush(stdout);
    return 1;
}
