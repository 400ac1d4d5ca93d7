/* Shared by the native stand-ins (coredll, graphics_throttlelauncher, graphics): the
 * libgdiplus flat API, loaded at run time, and the device-context helpers built on it.
 * Under Mono an HDC is what Graphics.GetHdc() returns: libgdiplus's GpGraphics pointer, which
 * GdipCreateFromHDC accepts. The DCs and images made here are of the same kind, so managed
 * Graphics.FromHdc() draws into them too. */
#ifndef TL_GDIP_H
#define TL_GDIP_H

#include <stddef.h>
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))
typedef int BOOL;

#define PixelFormat32bppPARGB 0x000E200B
#define PixelFormat32bppARGB  0x0026200A

/* BITMAPINFOHEADER + one RGBQUAD, as PlatformAPIs.BITMAPINFO (44 bytes). */
typedef struct {
	uint32_t biSize;
	int32_t biWidth, biHeight;
	uint16_t biPlanes, biBitCount;
	uint32_t biCompression, biSizeImage;
	int32_t biXPelsPerMeter, biYPelsPerMeter;
	uint32_t biClrUsed, biClrImportant;
	uint32_t bmiColors;
} BITMAPINFO;

/* PngPool.PngPoolElement.PNGINFO (Pack = 1, bool as 4-byte BOOL). A surface (LoadPng,
 * PngCreate) has bitmap = GpBitmap, hDC = GpGraphics on it, dest = ppbImage = its premultiplied
 * BGRA rows, top-down, as info describes. An array (LoadPngArray) has only ppbImage: straight
 * RGBA rows, top-down, piChannels = 4. */
#pragma pack(push, 1)
typedef struct {
	BOOL compressed;
	int32_t Height, Width, piChannels;
	uint8_t BackColor[3];
	void *ppbImage, *bitmap, *dest, *hDC;
	BOOL transparent;
	void *Old;
	BITMAPINFO info;
} PNGINFO;
#pragma pack(pop)

/* A drawing surface: premultiplied BGRA pixels we own, the GpBitmap over them and a
 * GpGraphics on it that serves as its HDC. */
typedef struct {
	void *bits, *bitmap, *hdc;
} tl_surface;

/* GDI+ BitmapData; libgdiplus keeps more of its own after the public fields. */
typedef struct { int32_t Width, Height, Stride, PixelFormat; void *Scan0; uintptr_t Reserved; char libgdiplus[128]; } tl_bitmapdata;

extern struct tl_gdip {
	int (*LoadImageFromFile)(const uint16_t *, void **);
	int (*GetImageWidth)(void *, uint32_t *);
	int (*GetImageHeight)(void *, uint32_t *);
	int (*CreateBitmapFromScan0)(int, int, int, int, void *, void **);
	int (*GetImageGraphicsContext)(void *, void **);
	int (*CreateFromHDC)(void *, void **);
	int (*DeleteGraphics)(void *);
	int (*DisposeImage)(void *);
	int (*DrawImageRectI)(void *, void *, int, int, int, int);
	int (*DrawImageRectRectI)(void *, void *, int, int, int, int, int, int, int, int, int, void *, void *, void *);
	int (*SetCompositingMode)(void *, int);
	int (*SetInterpolationMode)(void *, int);
	int (*GetInterpolationMode)(void *, int *);
	int (*TranslateWorldTransform)(void *, float, float, int);
	int (*RotateWorldTransform)(void *, float, int);
	int (*CreateImageAttributes)(void **);
	int (*SetImageAttributesColorMatrix)(void *, int, BOOL, const float *, const float *, int);
	int (*DisposeImageAttributes)(void *);
	int (*BitmapLockBits)(void *, const int *, unsigned, int, tl_bitmapdata *);
	int (*BitmapUnlockBits)(void *, tl_bitmapdata *);
	int (*CreateRegion)(void **);
	int (*GetClip)(void *, void *);
	int (*SetClipRegion)(void *, void *, int);
	int (*DeleteRegion)(void *);
	int (*GetDC)(void *, void **);
	int (*ReleaseDC)(void *, void *);
	int (*CreateHICONFromBitmap)(void *, void **);
} tl_gdip;

int tl_gdip_load(void);
/* UTF-8 path (as Mono passes a string) to a NUL-terminated UTF-16 one, '\\' read as '/'. */
uint16_t *tl_utf16_path(const char *path);
int tl_surface_create(int w, int h, tl_surface *s);
void tl_surface_free(tl_surface *s);
/* The header of a 32-bit top-down DIB of w x h, as the surfaces' pixels are laid out. */
void tl_bitmapinfo(BITMAPINFO *bi, int w, int h);
/* The GpBitmap behind an HDC (a memory DC), or NULL. */
void *tl_image_of_hdc(void *hdc);
/* A new GpGraphics drawing into hdc (clip carried over), to be freed with DeleteGraphics. */
void *tl_graphics_of_hdc(void *hdc);
/* Draws src (sx,sy,sw,sh) at (dx,dy,dw,dh) on hdc. alpha: constant opacity 0-255;
 * per_pixel: honour the source's own alpha; copy: replace instead of blend; interp: GDI+
 * InterpolationMode, or -1 for the DC's own. */
int tl_draw(void *hdc, void *src, int dx, int dy, int dw, int dh, int sx, int sy, int sw, int sh,
	int alpha, int per_pixel, int copy, int interp);

#endif
