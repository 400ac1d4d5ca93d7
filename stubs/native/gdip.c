/* Shared part of the native stand-ins for coredll (Windows CE system library) and the
 * launcher's PNG renderer (graphics_throttlelauncher, graphics): hands drawing on to
 * libgdiplus, which Mono's System.Drawing uses, loaded with dlopen so that building needs no
 * -dev package. See gdip.h. */
#include <dlfcn.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include "gdip.h"

struct tl_gdip tl_gdip;
static int loaded = 0, image_slot = -1;
static pthread_mutex_t load_lock = PTHREAD_MUTEX_INITIALIZER;

/* GpGraphics keeps the image it draws into; its place in the (private) structure is found once
 * by making two bitmaps and looking for each one's pointer in its own graphics. */
static void find_image_slot(void)
{
	void *b[2] = { 0, 0 }, *g[2] = { 0, 0 };
	int i, k;
	for (k = 0; k < 2; k++)
		if (tl_gdip.CreateBitmapFromScan0(1, 1, 0, PixelFormat32bppPARGB, NULL, &b[k]) || tl_gdip.GetImageGraphicsContext(b[k], &g[k]))
			goto out;
	for (i = 0; i < 32; i++)
		if (((void **)g[0])[i] == b[0] && ((void **)g[1])[i] == b[1]) {
			image_slot = i;
			break;
		}
out:
	for (k = 0; k < 2; k++) {
		if (g[k]) tl_gdip.DeleteGraphics(g[k]);
		if (b[k]) tl_gdip.DisposeImage(b[k]);
	}
}

int tl_gdip_load(void)
{
	static const char *names[] = { "GdipLoadImageFromFile", "GdipGetImageWidth", "GdipGetImageHeight",
		"GdipCreateBitmapFromScan0", "GdipGetImageGraphicsContext", "GdipCreateFromHDC", "GdipDeleteGraphics",
		"GdipDisposeImage", "GdipDrawImageRectI", "GdipDrawImageRectRectI", "GdipSetCompositingMode",
		"GdipSetInterpolationMode", "GdipGetInterpolationMode", "GdipTranslateWorldTransform",
		"GdipRotateWorldTransform", "GdipCreateImageAttributes", "GdipSetImageAttributesColorMatrix",
		"GdipDisposeImageAttributes", "GdipBitmapLockBits", "GdipBitmapUnlockBits", "GdipCreateRegion",
		"GdipGetClip", "GdipSetClipRegion", "GdipDeleteRegion", "GdipGetDC", "GdipReleaseDC",
		"GdipCreateHICONFromBitmap" };
	void *lib, **slot = (void **)&tl_gdip;
	unsigned i;
	pthread_mutex_lock(&load_lock);
	if (!loaded && (lib = dlopen("libgdiplus.so.0", RTLD_NOW))) {
		int *started = dlsym(lib, "gdiplusInitialized");
		for (i = 0; i < sizeof names / sizeof *names; i++)
			if (!(slot[i] = dlsym(lib, names[i])))
				break;
		if (i == sizeof names / sizeof *names) {
			/* Mono starts GDI+ when System.Drawing is first used; start it if that is yet to come. */
			if (started && !*started) {
				int (*startup)(uintptr_t *, const void *, void *) = dlsym(lib, "GdiplusStartup");
				struct { uint32_t version; void *callback; BOOL suppress1, suppress2; } input = { 1, 0, 0, 0 };
				uintptr_t token;
				if (startup) startup(&token, &input, NULL);
			}
			find_image_slot();
			loaded = 1;
		}
	}
	pthread_mutex_unlock(&load_lock);
	return loaded;
}

uint16_t *tl_utf16_path(const char *p)
{
	uint16_t *w, *o;
	if (!p || !(w = o = malloc((strlen(p) + 1) * sizeof *w)))
		return NULL;
	while (*p) {
		const unsigned char *u = (const unsigned char *)p;
		uint32_t c = u[0];
		int n = c < 0x80 ? 0 : c < 0xE0 ? 1 : c < 0xF0 ? 2 : 3;
		if (n) c &= 0x3F >> n;
		p++;
		while (n-- && (*p & 0xC0) == 0x80)
			c = c << 6 | (*p++ & 0x3F);
		if (c == '\\') c = '/';
		if (c >= 0x10000) {
			c -= 0x10000;
			*o++ = 0xD800 | c >> 10;
			c = 0xDC00 | (c & 0x3FF);
		}
		*o++ = c;
	}
	*o = 0;
	return w;
}

int tl_surface_create(int w, int h, tl_surface *s)
{
	memset(s, 0, sizeof *s);
	if (w <= 0 || h <= 0 || !tl_gdip_load() || !(s->bits = calloc((size_t)w * h, 4)))
		return 0;
	if (tl_gdip.CreateBitmapFromScan0(w, h, w * 4, PixelFormat32bppPARGB, s->bits, &s->bitmap)
		|| tl_gdip.GetImageGraphicsContext(s->bitmap, &s->hdc)) {
		tl_surface_free(s);
		return 0;
	}
	return 1;
}

void tl_surface_free(tl_surface *s)
{
	if (s->hdc) tl_gdip.DeleteGraphics(s->hdc);
	if (s->bitmap) tl_gdip.DisposeImage(s->bitmap);
	free(s->bits);
	memset(s, 0, sizeof *s);
}

void tl_bitmapinfo(BITMAPINFO *bi, int w, int h)
{
	memset(bi, 0, sizeof *bi);
	bi->biSize = 40;
	bi->biWidth = w;
	bi->biHeight = -h;
	bi->biPlanes = 1;
	bi->biBitCount = 32;
	bi->biSizeImage = (uint32_t)w * h * 4;
}

void *tl_image_of_hdc(void *hdc)
{
	if (!hdc || !tl_gdip_load() || image_slot < 0)
		return NULL;
	return ((void **)hdc)[image_slot];
}

void *tl_graphics_of_hdc(void *hdc)
{
	void *g = NULL, *clip = NULL, *again;
	int mode, out;
	if (!hdc || !tl_gdip_load() || tl_gdip.CreateFromHDC(hdc, &g))
		return NULL;
	/* As GetHdc() on Windows hands the clip region on to the DC. While its HDC is out, the
	 * graphics takes no calls: it is given back for the reading and taken out again. */
	out = !tl_gdip.ReleaseDC(hdc, hdc);
	if (!tl_gdip.CreateRegion(&clip) && !tl_gdip.GetClip(hdc, clip))
		tl_gdip.SetClipRegion(g, clip, 0);
	if (clip) tl_gdip.DeleteRegion(clip);
	if (!tl_gdip.GetInterpolationMode(hdc, &mode))
		tl_gdip.SetInterpolationMode(g, mode);
	if (out) tl_gdip.GetDC(hdc, &again);
	return g;
}

int tl_draw(void *hdc, void *src, int dx, int dy, int dw, int dh, int sx, int sy, int sw, int sh,
	int alpha, int per_pixel, int copy, int interp)
{
	float m[25] = { 1, 0, 0, 0, 0,  0, 1, 0, 0, 0,  0, 0, 1, 0, 0,  0, 0, 0, 1, 0,  0, 0, 0, 0, 1 };
	void *g, *attr = NULL;
	int st;
	if (!src || !(g = tl_graphics_of_hdc(hdc)))
		return 0;
	if (interp >= 0)
		tl_gdip.SetInterpolationMode(g, interp);
	if (copy)
		tl_gdip.SetCompositingMode(g, 1 /* CompositingModeSourceCopy */);
	if (alpha < 255 || !per_pixel) {
		/* Output alpha = source alpha * alpha/255, or alpha/255 alone when the source's own is ignored. */
		m[18] = per_pixel ? alpha / 255.0f : 0;
		m[23] = per_pixel ? 0 : alpha / 255.0f;
		if (!tl_gdip.CreateImageAttributes(&attr))
			tl_gdip.SetImageAttributesColorMatrix(attr, 0, 1, m, NULL, 0);
	}
	st = tl_gdip.DrawImageRectRectI(g, src, dx, dy, dw, dh, sx, sy, sw, sh, 2 /* UnitPixel */, attr, NULL, NULL);
	if (attr) tl_gdip.DisposeImageAttributes(attr);
	tl_gdip.DeleteGraphics(g);
	return st == 0;
}
