/* Stands in for graphics_throttlelauncher.dll, the launcher's native PNG renderer: loads PNG
 * files into 32-bit premultiplied surfaces that have an HDC of their own, and paints, rotates
 * and fixes them; decoding and drawing are handed on to libgdiplus. Only the functions that
 * Png.cs, PngPool.cs, BM_Buffer.cs and InnerBuffer.cs call. */
#include <math.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include "gdip.h"

typedef struct { int32_t x, y; } POINT;
typedef struct { int32_t left, top, right, bottom; } RECT;

/* InnerBuffer.RENDERING_BUFFER (default packing). */
typedef struct {
	int32_t Height, Width;
	BOOL truetype;
	void *bitmap, *dst, *hDC, *Old;
	BITMAPINFO bmi;
} RENDERING_BUFFER;

static int from_surface(PNGINFO *png, tl_surface *s, int w, int h)
{
	memset(png, 0, sizeof *png);
	png->Width = w;
	png->Height = h;
	png->piChannels = 4;
	png->ppbImage = png->dest = s->bits;
	png->bitmap = s->bitmap;
	png->hDC = s->hdc;
	tl_bitmapinfo(&png->info, w, h);
	return 1;
}

static tl_surface surface_of(const PNGINFO *png)
{
	tl_surface s = { png->dest, png->bitmap, png->hDC };
	return s;
}

static int has_transparency(const uint8_t *p, size_t n)
{
	for (; n--; p += 4)
		if (p[3] != 255)
			return 1;
	return 0;
}

EXPORT BOOL PngCreate(int Width, int Height, PNGINFO *info)
{
	tl_surface s;
	if (!tl_surface_create(Width, Height, &s))
		return 0;
	from_surface(info, &s, Width, Height);
	info->transparent = 1;
	return 1;
}

/* Decodes path into a new surface of the picture's size. */
static int decode(const char *path, tl_surface *s, uint32_t *w, uint32_t *h)
{
	uint16_t *wpath;
	void *img = NULL;
	int ok = 0;
	if (!tl_gdip_load() || !(wpath = tl_utf16_path(path)))
		return 0;
	if (!tl_gdip.LoadImageFromFile(wpath, &img) && !tl_gdip.GetImageWidth(img, w) && !tl_gdip.GetImageHeight(img, h)
		&& tl_surface_create(*w, *h, s)) {
		ok = tl_draw(s->hdc, img, 0, 0, *w, *h, 0, 0, *w, *h, 255, 1, 1, -1);
		if (!ok) tl_surface_free(s);
	}
	if (img) tl_gdip.DisposeImage(img);
	free(wpath);
	return ok;
}

EXPORT BOOL LoadPng(const char *filename, PNGINFO *png)
{
	tl_surface s;
	uint32_t w, h;
	if (!decode(filename, &s, &w, &h))
		return 0;
	from_surface(png, &s, w, h);
	png->transparent = has_transparency(s.bits, (size_t)w * h);
	return 1;
}

EXPORT BOOL DisposePng(PNGINFO *png)
{
	tl_surface s = surface_of(png);
	if (!s.bitmap)
		return 0;
	tl_surface_free(&s);
	png->bitmap = png->hDC = png->dest = png->ppbImage = NULL;
	return 1;
}

/* png and mask hold the same picture drawn over transparent black and over white: where they
 * differ the picture let the background through, which gives each pixel its alpha. */
EXPORT BOOL Diff(PNGINFO *png, PNGINFO *mask)
{
	uint8_t *p = png->dest, *m = mask->dest;
	size_t n;
	int c, a;
	if (!p || !m || png->Width != mask->Width || png->Height != mask->Height)
		return 0;
	for (n = (size_t)png->Width * png->Height; n--; p += 4, m += 4) {
		a = 255 - ((m[0] - p[0]) + (m[1] - p[1]) + (m[2] - p[2])) / 3;
		a = a < 0 ? 0 : a > 255 ? 255 : a;
		for (c = 0; c < 3; c++)
			if (p[c] > a) p[c] = a;
		p[3] = a;
	}
	png->transparent = 1;
	return 1;
}

EXPORT BOOL PaintPngStretched(void *hdc, int X, int Y, int cxWinSize, int cyWinSize, PNGINFO *info)
{
	if (!info->bitmap)
		return 0;
	return tl_draw(hdc, info->bitmap, X, Y, cxWinSize, cyWinSize, 0, 0, info->Width, info->Height, 255, 1, 0, -1);
}

/* output: png turned by rad (clockwise on screen) about center, on a surface just big enough
 * for it; center comes back as the same point in output. */
EXPORT BOOL InterpolatedRotate(PNGINFO *png, PNGINFO *output, double rad, POINT *center)
{
	double c = cos(rad), s = sin(rad), minx = 1e9, miny = 1e9, maxx = -1e9, maxy = -1e9;
	int i, w, h;
	tl_surface out;
	void *g;
	if (!png->bitmap)
		return 0;
	for (i = 0; i < 4; i++) {
		double dx = (i & 1 ? png->Width : 0) - center->x, dy = (i & 2 ? png->Height : 0) - center->y;
		double x = center->x + dx * c - dy * s, y = center->y + dx * s + dy * c;
		minx = fmin(minx, x); maxx = fmax(maxx, x);
		miny = fmin(miny, y); maxy = fmax(maxy, y);
	}
	w = (int)ceil(maxx - minx - 1e-6);
	h = (int)ceil(maxy - miny - 1e-6);
	if (!tl_surface_create(w, h, &out) || !(g = tl_graphics_of_hdc(out.hdc))) {
		tl_surface_free(&out);
		return 0;
	}
	tl_gdip.SetInterpolationMode(g, 3 /* Bilinear */);
	tl_gdip.TranslateWorldTransform(g, -center->x, -center->y, 1 /* Append */);
	tl_gdip.RotateWorldTransform(g, (float)(rad * 180 / M_PI), 1);
	tl_gdip.TranslateWorldTransform(g, center->x - minx, center->y - miny, 1);
	tl_gdip.DrawImageRectI(g, png->bitmap, 0, 0, png->Width, png->Height);
	tl_gdip.DeleteGraphics(g);
	from_surface(output, &out, w, h);
	output->transparent = 1;
	center->x = (int)lround(center->x - minx);
	center->y = (int)lround(center->y - miny);
	return 1;
}

EXPORT BOOL LoadPngArray(const char *path, PNGINFO *info)
{
	tl_surface s;
	uint32_t w, h;
	uint8_t *p;
	size_t n;
	memset(info, 0, sizeof *info);
	if (!decode(path, &s, &w, &h))
		return 0;
	/* Straight-alpha RGBA rows, the order a texture upload takes. */
	for (p = s.bits, n = (size_t)w * h; n--; p += 4) {
		uint8_t b = p[0], g = p[1], r = p[2], a = p[3];
		p[0] = a ? r * 255 / a : 0;
		p[1] = a ? g * 255 / a : 0;
		p[2] = a ? b * 255 / a : 0;
	}
	info->ppbImage = s.bits;
	s.bits = NULL;
	tl_surface_free(&s);
	info->Width = w;
	info->Height = h;
	info->piChannels = 4;
	info->transparent = has_transparency(info->ppbImage, (size_t)w * h);
	return 1;
}

EXPORT BOOL DestroyPngArray(PNGINFO info)
{
	free(info.ppbImage);
	return info.ppbImage != NULL;
}

/* Pixels in the rectangle that have colour but no alpha are made opaque. */
EXPORT BOOL NormalizePngRect(PNGINFO *png, RECT *r)
{
	int x, y;
	if (!png->dest)
		return 0;
	for (y = r->top < 0 ? 0 : r->top; y < r->bottom && y < png->Height; y++)
		for (x = r->left < 0 ? 0 : r->left; x < r->right && x < png->Width; x++) {
			uint8_t *p = (uint8_t *)png->dest + ((size_t)y * png->Width + x) * 4;
			if ((p[0] | p[1] | p[2]) && !p[3])
				p[3] = 255;
		}
	return 1;
}

/* The rectangle becomes fully transparent. */
EXPORT BOOL ClearRect(PNGINFO *png, int X, int Y, int Width, int Height)
{
	int y, x0 = X < 0 ? 0 : X, x1 = X + Width > png->Width ? png->Width : X + Width;
	if (!png->dest)
		return 0;
	for (y = Y < 0 ? 0 : Y; y < Y + Height && y < png->Height; y++)
		if (x1 > x0)
			memset((uint8_t *)png->dest + ((size_t)y * png->Width + x0) * 4, 0, (size_t)(x1 - x0) * 4);
	png->transparent = 1;
	return 1;
}

/* Live buffers, so that DisposeBuffer frees only a buffer CreateBuffer made. */
static struct live { tl_surface s; struct live *next; } *buffers;
static pthread_mutex_t buffers_lock = PTHREAD_MUTEX_INITIALIZER;

EXPORT BOOL CreateBuffer(RENDERING_BUFFER *buffer, void *hdcCompat, int Width, int Height, BOOL truetype)
{
	tl_surface s;
	struct live *l;
	memset(buffer, 0, sizeof *buffer);
	if (!tl_surface_create(Width, Height, &s) || !(l = malloc(sizeof *l))) {
		tl_surface_free(&s);
		return 0;
	}
	buffer->Width = Width;
	buffer->Height = Height;
	buffer->truetype = truetype;
	buffer->bitmap = s.bitmap;
	buffer->dst = s.bits;
	buffer->hDC = s.hdc;
	tl_bitmapinfo(&buffer->bmi, Width, Height);
	pthread_mutex_lock(&buffers_lock);
	l->s = s;
	l->next = buffers;
	buffers = l;
	pthread_mutex_unlock(&buffers_lock);
	return 1;
}

EXPORT BOOL DisposeBuffer(RENDERING_BUFFER *buffer)
{
	struct live **l, *found = NULL;
	pthread_mutex_lock(&buffers_lock);
	for (l = &buffers; *l; l = &(*l)->next)
		if ((*l)->s.hdc == buffer->hDC) {
			found = *l;
			*l = found->next;
			break;
		}
	pthread_mutex_unlock(&buffers_lock);
	if (found) {
		tl_surface_free(&found->s);
		free(found);
	}
	memset(buffer, 0, sizeof *buffer);
	return found != NULL;
}

EXPORT BOOL DrawPng2Buffer(RENDERING_BUFFER buffer, int X, int Y, int Width, int Height, PNGINFO info)
{
	if (!info.bitmap)
		return 0;
	return tl_draw(buffer.hDC, info.bitmap, X, Y, Width, Height, 0, 0, info.Width, info.Height, 255, 1, 0, -1);
}
