/* Stands in for graphics.dll, the launcher's native PNG renderer for groups of pictures
 * (PngGroup.cs): the pictures of a group are drawn on a surface of their own, which is laid
 * over the target DC in one go at the end. Drawing is handed on to libgdiplus. */
#include "gdip.h"

/* PngGroup.PNGGROUPINFO */
typedef struct {
	int32_t X, Y, Width, Height;
	void *bitmap, *Old, *hDC, *dst;
} PNGGROUPINFO;

EXPORT BOOL StartRenderingGroup(void *hdc, int X, int Y, int Width, int Height, PNGGROUPINFO *group)
{
	tl_surface s;
	group->X = X;
	group->Y = Y;
	group->Width = Width;
	group->Height = Height;
	group->Old = NULL;
	if (!tl_surface_create(Width, Height, &s)) {
		group->bitmap = group->hDC = group->dst = NULL;
		return 0;
	}
	group->bitmap = s.bitmap;
	group->hDC = s.hdc;
	group->dst = s.bits;
	return 1;
}

/* X and Y are on the target DC, as the group's own are. */
EXPORT BOOL PaintPngGroupStretched(void *hdc, int X, int Y, int cxWinSize, int cyWinSize, PNGGROUPINFO group, PNGINFO *info)
{
	if (!group.hDC || !info->bitmap)
		return 0;
	return tl_draw(group.hDC, info->bitmap, X - group.X, Y - group.Y, cxWinSize, cyWinSize,
		0, 0, info->Width, info->Height, 255, 1, 0, -1);
}

/* Lays the group over hdc and frees it. */
EXPORT BOOL EndRenderingGroup(void *hdc, PNGGROUPINFO info)
{
	tl_surface s = { info.dst, info.bitmap, info.hDC };
	int ok;
	if (!info.bitmap)
		return 0;
	ok = tl_draw(hdc, info.bitmap, info.X, info.Y, info.Width, info.Height, 0, 0, info.Width, info.Height, 255, 1, 0, -1);
	tl_surface_free(&s);
	return ok;
}
