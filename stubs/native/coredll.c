/* Stands in for coredll.dll, the Windows CE system library: only the functions the code imports
 * and calls. It answers as a device on which the launcher's process is alone: no other
 * windows, no shell icons, no loadable libraries. Window procedures set with SetWindowLong
 * are kept per window and reached by SendMessage/CallWindowProc in this process; named mutexes
 * and file mappings live in this process. Drawing on an HDC is handed on to libgdiplus (an
 * HDC under Mono is a GpGraphics; see gdip.h). Strings come as UTF-8, as Mono passes them.
 * "SetLastError" is errno, which Mono reads for Marshal.GetLastWin32Error. */
#include <dlfcn.h>
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include "gdip.h"

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_MOD_NOT_FOUND 126
#define ERROR_PROC_NOT_FOUND 127
#define ERROR_ALREADY_EXISTS 183
#define ERROR_INVALID_WINDOW_HANDLE 1400
#define ERROR_INVALID_ICON_HANDLE 1402

typedef intptr_t (*WNDPROC)(intptr_t, uint32_t, intptr_t, intptr_t);
typedef struct { int32_t left, top, right, bottom; } RECT;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t released = PTHREAD_COND_INITIALIZER;

EXPORT uint32_t GetTickCount(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return (uint32_t)(t.tv_sec * 1000 + t.tv_nsec / 1000000);
}

/* ---- windows ---- */

/* The windows this process has told us about: their procedure, visibility and size. */
static struct wnd {
	intptr_t hwnd;
	WNDPROC proc;
	int visible;
	RECT rect;
	struct wnd *next;
} *windows;
static intptr_t foreground;

static struct wnd *find_wnd(intptr_t hwnd, int add)
{
	struct wnd *w;
	for (w = windows; w; w = w->next)
		if (w->hwnd == hwnd)
			return w;
	if (!add || !hwnd || !(w = calloc(1, sizeof *w)))
		return NULL;
	w->hwnd = hwnd;
	w->next = windows;
	return windows = w;
}

/* The desktop is the X display's root window; its client area is the screen. */
static intptr_t desktop;
static int screen_w, screen_h;
static pthread_once_t desktop_once = PTHREAD_ONCE_INIT;

static void find_desktop(void)
{
	void *x = dlopen("libX11.so.6", RTLD_NOW), *dpy;
	void *(*open)(const char *);
	int (*close)(void *), (*scr)(void *), (*width)(void *, int), (*height)(void *, int);
	unsigned long (*root)(void *, int);
	if (!x || !(open = dlsym(x, "XOpenDisplay")) || !(close = dlsym(x, "XCloseDisplay")) || !(scr = dlsym(x, "XDefaultScreen"))
		|| !(width = dlsym(x, "XDisplayWidth")) || !(height = dlsym(x, "XDisplayHeight")) || !(root = dlsym(x, "XRootWindow"))
		|| !(dpy = open(NULL)))
		return;
	desktop = (intptr_t)root(dpy, scr(dpy));
	screen_w = width(dpy, scr(dpy));
	screen_h = height(dpy, scr(dpy));
	close(dpy);
}

EXPORT intptr_t GetDesktopWindow(void)
{
	pthread_once(&desktop_once, find_desktop);
	return desktop;
}

EXPORT intptr_t GetForegroundWindow(void)
{
	return foreground;
}

EXPORT BOOL SetForegroundWindow(intptr_t hwnd)
{
	struct wnd *w;
	if (!hwnd)
		return 0;
	pthread_mutex_lock(&lock);
	if ((w = find_wnd(hwnd, 1)))
		w->visible = 1;
	foreground = hwnd;
	pthread_mutex_unlock(&lock);
	return 1;
}

/* Returns whether the window was visible before. Hiding or minimizing the foreground window
 * hands the foreground to the desktop. */
EXPORT BOOL ShowWindow(intptr_t hwnd, int nCmdShow)
{
	struct wnd *w;
	int was = 0;
	pthread_mutex_lock(&lock);
	if ((w = find_wnd(hwnd, 1))) {
		was = w->visible;
		w->visible = nCmdShow != 0 /* SW_HIDE */;
		if ((nCmdShow == 0 || nCmdShow == 6 /* SW_MINIMIZE */) && foreground == hwnd)
			foreground = GetDesktopWindow();
	}
	pthread_mutex_unlock(&lock);
	return was;
}

EXPORT BOOL IsWindowVisible(intptr_t hwnd)
{
	struct wnd *w;
	int v;
	if (hwnd && hwnd == GetDesktopWindow())
		return 1;
	pthread_mutex_lock(&lock);
	v = (w = find_wnd(hwnd, 0)) && w->visible;
	pthread_mutex_unlock(&lock);
	return v;
}

EXPORT BOOL MoveWindow(intptr_t hwnd, int X, int Y, int nWidth, int nHeight, BOOL bRepaint)
{
	struct wnd *w;
	pthread_mutex_lock(&lock);
	if ((w = find_wnd(hwnd, 0))) {
		RECT r = { X, Y, X + nWidth, Y + nHeight };
		w->rect = r;
	}
	pthread_mutex_unlock(&lock);
	if (!w)
		errno = ERROR_INVALID_WINDOW_HANDLE;
	return w != NULL;
}

EXPORT BOOL GetClientRect(intptr_t hwnd, RECT *r)
{
	struct wnd *w;
	memset(r, 0, sizeof *r);
	if (hwnd && hwnd == GetDesktopWindow()) {
		r->right = screen_w;
		r->bottom = screen_h;
		return 1;
	}
	pthread_mutex_lock(&lock);
	if ((w = find_wnd(hwnd, 0))) {
		r->right = w->rect.right - w->rect.left;
		r->bottom = w->rect.bottom - w->rect.top;
	}
	pthread_mutex_unlock(&lock);
	if (!w)
		errno = ERROR_INVALID_WINDOW_HANDLE;
	return w != NULL;
}

/* No window classes or captions are known here. */
EXPORT intptr_t FindWindow(const char *lpClassName, const char *lpWindowName)
{
	errno = ERROR_FILE_NOT_FOUND;
	return 0;
}

/* No other top-level windows, owners or children. */
EXPORT intptr_t GetWindow(intptr_t hwnd, uint32_t uCmd)
{
	return 0;
}

EXPORT intptr_t GetParent(intptr_t hwnd)
{
	return 0;
}

EXPORT int GetWindowTextLength(intptr_t hwnd)
{
	return 0;
}

EXPORT int GetWindowText(intptr_t hwnd, char *lpString, int nMaxCount)
{
	if (lpString && nMaxCount > 0)
		*lpString = 0;
	return 0;
}

/* No window here has a DC or can be given a parent. */
EXPORT void *GetDC(intptr_t hwnd)
{
	errno = ERROR_INVALID_WINDOW_HANDLE;
	return NULL;
}

EXPORT int ReleaseDC(intptr_t hwnd, void *hdc)
{
	return 0;
}

EXPORT intptr_t SetParent(intptr_t child, intptr_t parent)
{
	errno = ERROR_INVALID_WINDOW_HANDLE;
	return 0;
}

/* Every window is this process's. */
EXPORT uint32_t GetWindowThreadProcessId(intptr_t hwnd, uint32_t *lpdwProcessId)
{
	if (!hwnd) {
		errno = ERROR_INVALID_WINDOW_HANDLE;
		return 0;
	}
	if (lpdwProcessId)
		*lpdwProcessId = getpid();
	return getpid();
}

/* A process handle is its id. */
EXPORT intptr_t OpenProcess(uint32_t flags, BOOL fInherit, uint32_t pid)
{
	char p[32];
	snprintf(p, sizeof p, "/proc/%u", pid);
	if (access(p, F_OK)) {
		errno = ERROR_INVALID_PARAMETER;
		return 0;
	}
	return pid;
}

/* Nothing is held for a process handle. */
EXPORT BOOL CloseHandle(intptr_t h)
{
	return 1;
}

EXPORT int GetModuleFileName(intptr_t hModule, char *name, int cch)
{
	char p[32];
	ssize_t n;
	if (cch <= 0)
		return 0;
	snprintf(p, sizeof p, "/proc/%ld/exe", hModule ? (long)hModule : (long)getpid());
	if ((n = readlink(p, name, cch - 1)) < 0) {
		errno = ERROR_INVALID_HANDLE;
		n = 0;
	}
	name[n] = 0;
	return n;
}

EXPORT intptr_t GetWindowLong(intptr_t hwnd, int nIndex)
{
	struct wnd *w;
	intptr_t v = 0;
	pthread_mutex_lock(&lock);
	if (nIndex == -4 /* GWL_WNDPROC */ && (w = find_wnd(hwnd, 0)))
		v = (intptr_t)w->proc;
	pthread_mutex_unlock(&lock);
	return v;
}

/* Only GWL_WNDPROC is kept: returns the previous procedure. */
EXPORT intptr_t SetWindowLong(intptr_t hwnd, int nIndex, intptr_t dwNewLong)
{
	struct wnd *w;
	intptr_t old = 0;
	if (nIndex != -4 || !hwnd) {
		errno = ERROR_INVALID_PARAMETER;
		return 0;
	}
	pthread_mutex_lock(&lock);
	if ((w = find_wnd(hwnd, 1))) {
		old = (intptr_t)w->proc;
		w->proc = (WNDPROC)dwNewLong;
		/* A window first hooked is the process's shown window: alone on the device, it is in front. */
		if (!old) {
			w->visible = 1;
			foreground = hwnd;
		}
	}
	pthread_mutex_unlock(&lock);
	return old;
}

EXPORT intptr_t CallWindowProc(intptr_t lpPrevWndFunc, intptr_t hWnd, uint32_t Msg, intptr_t wParam, intptr_t lParam)
{
	return lpPrevWndFunc ? ((WNDPROC)lpPrevWndFunc)(hWnd, Msg, wParam, lParam) : 0;
}

/* Calls the window's procedure; HWND_BROADCAST reaches every window that has one. */
EXPORT intptr_t SendMessage(intptr_t hwnd, uint32_t Msg, intptr_t wParam, intptr_t lParam)
{
	struct wnd *w;
	intptr_t r = 0, (*to)[2] = NULL;
	int n = 0, i;
	pthread_mutex_lock(&lock);
	for (w = windows; w; w = w->next)
		if (w->proc && (hwnd == 0xFFFF || w->hwnd == hwnd) && (to = realloc(to, (n + 1) * sizeof *to))) {
			to[n][0] = w->hwnd;
			to[n++][1] = (intptr_t)w->proc;
		}
	pthread_mutex_unlock(&lock);
	for (i = 0; i < n; i++)
		r = ((WNDPROC)to[i][1])(to[i][0], Msg, wParam, lParam);
	free(to);
	return hwnd == 0xFFFF ? 0 : r;
}

/* No input panel. */
EXPORT BOOL SipShowIM(int dwFlag)
{
	return 0;
}

/* ---- device ---- */

/* IOCTL_HAL_GET_DEVICEID: DEVICE_ID from the machine id, its first half as the preset id and
 * its second as the platform id. Other codes (reboot among them) are not supported. */
EXPORT BOOL KernelIoControl(int code, void *in, int insize, uint8_t *out, int outsize, int *returned)
{
	uint8_t id[16] = { 0 };
	uint32_t head[5] = { 36, 20, 8, 28, 8 };
	unsigned b, i = 0;
	FILE *f;
	if (code != 0x01010054) {
		errno = ERROR_NOT_SUPPORTED;
		return 0;
	}
	if (!(f = fopen("/etc/machine-id", "r"))) {
		errno = ERROR_NOT_SUPPORTED;
		return 0;
	}
	while (i < 16 && fscanf(f, "%2x", &b) == 1)
		id[i++] = b;
	fclose(f);
	if (!out || outsize < 36) {
		if (out && outsize >= 4)
			memcpy(out, head, 4);
		errno = ERROR_INSUFFICIENT_BUFFER;
		return 0;
	}
	memcpy(out, head, 20);
	memcpy(out + 20, id, 16);
	if (returned)
		*returned = 36;
	return 1;
}

/* From /proc/meminfo, in bytes; the address space is a 32-bit process's 2 GB less what this
 * process maps. Values are capped at 2 GB - 1 as the callers read them as int too. */
EXPORT void GlobalMemoryStatus(uint32_t *m)
{
	unsigned long long total = 0, avail = 0, swap = 0, swapfree = 0, vm = 0, v, cap = 0x7FFFFFFF;
	char line[128];
	FILE *f;
	if ((f = fopen("/proc/meminfo", "r"))) {
		while (fgets(line, sizeof line, f)) {
			if (sscanf(line, "MemTotal: %llu", &v) == 1) total = v * 1024;
			else if (sscanf(line, "MemAvailable: %llu", &v) == 1) avail = v * 1024;
			else if (sscanf(line, "SwapTotal: %llu", &v) == 1) swap = v * 1024;
			else if (sscanf(line, "SwapFree: %llu", &v) == 1) swapfree = v * 1024;
		}
		fclose(f);
	}
	if ((f = fopen("/proc/self/status", "r"))) {
		while (fgets(line, sizeof line, f))
			if (sscanf(line, "VmSize: %llu", &v) == 1) vm = v * 1024;
		fclose(f);
	}
	m[0] = 32;
	m[1] = total ? (uint32_t)((total - avail) * 100 / total) : 0;
	m[2] = total < cap ? total : cap;
	m[3] = avail < cap ? avail : cap;
	m[4] = swap < cap ? swap : cap;
	m[5] = swapfree < cap ? swapfree : cap;
	m[6] = cap;
	m[7] = vm < cap ? cap - vm : 0;
}

/* ---- shell and libraries ---- */

/* No shell icons. */
/* Every existing file gets the shell's plain icon: a blank one, 32x32 or 16x16 (SHGFI_SMALLICON),
 * as an HICON of libgdiplus, which Mono's Icon.FromHandle reads. psfi starts with hIcon. */
EXPORT intptr_t SHGetFileInfo(const char *pszPath, uint32_t attrs, void *psfi, uint32_t cb, uint32_t flags)
{
	char *p = strdup(pszPath), *c;
	void *bitmap = NULL, *icon = NULL;
	int n = (flags & 1) ? 16 : 32, ok;
	for (c = p; *c; c++) if (*c == '\\') *c = '/';
	ok = !access(p, F_OK) && tl_gdip_load() && !tl_gdip.CreateBitmapFromScan0(n, n, 0, PixelFormat32bppARGB, NULL, &bitmap)
		&& !tl_gdip.CreateHICONFromBitmap(bitmap, &icon);
	if (bitmap) tl_gdip.DisposeImage(bitmap);
	free(p);
	if (!ok) return 0;
	*(void **)psfi = icon;
	return 1;
}

EXPORT BOOL DestroyIcon(intptr_t hIcon)
{
	if (!hIcon || !tl_gdip_load()) {
		errno = ERROR_INVALID_ICON_HANDLE;
		return 0;
	}
	return !tl_gdip.DisposeImage((void *)hIcon);
}

EXPORT intptr_t LoadLibrary(const char *name)
{
	errno = ERROR_MOD_NOT_FOUND;
	return 0;
}

EXPORT intptr_t GetProcAddress(intptr_t module, const void *name)
{
	errno = ERROR_PROC_NOT_FOUND;
	return 0;
}

/* The device's folders lie under $THROTTLE_DEVICE_ROOT, or the home folder: CSIDL_PROGRAMS (2)
 * Windows/Start Menu/Programs, CSIDL_WINDOWS (36) Windows, CSIDL_PROGRAM_FILES (38) Program Files. */
EXPORT BOOL SHGetSpecialFolderPath(intptr_t owner, char *path, int csidl, BOOL create)
{
	const char *root = getenv("THROTTLE_DEVICE_ROOT"), *sub;
	char *p;
	if (!root) root = getenv("HOME");
	sub = csidl == 2 ? "Windows/Start Menu/Programs" : csidl == 36 ? "Windows" : csidl == 38 ? "Program Files" : NULL;
	if (!sub || !root || snprintf(path, 260, "%s/%s", root, sub) >= 260) {
		errno = ERROR_INVALID_PARAMETER;
		return 0;
	}
	if (create)
		for (p = path + strlen(root) + 1;; p++)
			if (!*p || *p == '/') {
				char c = *p;
				*p = 0;
				mkdir(path, 0777);
				if (!(*p = c))
					break;
			}
	return 1;
}

/* ---- drawing ---- */

/* Stretch modes by DC, kept here as a DC's graphics takes no calls while its HDC is out; the
 * last 16 DCs given one are remembered, the others have BLACKONWHITE (1). HALFTONE (4) smooths,
 * the others pick pixels. */
static struct { void *hdc; int mode; } modes[16];
static int next_mode;

static int stretch_mode(void *hdc, int set)
{
	int i, old = 1;
	pthread_mutex_lock(&lock);
	for (i = 0; i < 16 && modes[i].hdc != hdc; i++)
		;
	if (i < 16)
		old = modes[i].mode;
	else if (set) {
		i = next_mode;
		next_mode = (next_mode + 1) % 16;
		modes[i].hdc = hdc;
	}
	if (set && i < 16)
		modes[i].mode = set;
	pthread_mutex_unlock(&lock);
	return old;
}

EXPORT int SetStretchBltMode(void *hdc, int mode)
{
	if (!hdc || mode < 1 || mode > 4) {
		errno = ERROR_INVALID_PARAMETER;
		return 0;
	}
	return stretch_mode(hdc, mode);
}

/* A memory DC over a 1x1 bitmap of its own. */
EXPORT void *CreateCompatibleDC(void *hdc)
{
	void *bitmap = NULL, *g = NULL;
	if (!tl_gdip_load() || tl_gdip.CreateBitmapFromScan0(1, 1, 0, PixelFormat32bppPARGB, NULL, &bitmap))
		return NULL;
	if (tl_gdip.GetImageGraphicsContext(bitmap, &g)) {
		tl_gdip.DisposeImage(bitmap);
		return NULL;
	}
	return g;
}

EXPORT BOOL DeleteDC(void *hdc)
{
	void *bitmap = tl_image_of_hdc(hdc);
	if (!bitmap)
		return 0;
	if (stretch_mode(hdc, 0) != 1)
		stretch_mode(hdc, 1);
	tl_gdip.DeleteGraphics(hdc);
	tl_gdip.DisposeImage(bitmap);
	return 1;
}

#define SRCCOPY 0xCC0020
#define SRCPAINT 0xEE0086

/* dest = dest | source, pixel by pixel, on a memory DC. */
static int paint_or(void *dst, int x, int y, int w, int h, void *src, int sx, int sy, int sw, int sh, int interp)
{
	void *d = tl_image_of_hdc(dst), *tmp = NULL, *g = NULL;
	tl_bitmapdata a = { 0 }, b = { 0 };
	uint32_t dw, dh;
	int r[4], ok = 0, i, j;
	if (!d || tl_gdip.GetImageWidth(d, &dw) || tl_gdip.GetImageHeight(d, &dh))
		return 0;
	r[0] = x < 0 ? 0 : x;
	r[1] = y < 0 ? 0 : y;
	r[2] = (x + w > (int)dw ? (int)dw : x + w) - r[0];
	r[3] = (y + h > (int)dh ? (int)dh : y + h) - r[1];
	if (r[2] <= 0 || r[3] <= 0)
		return 1;
	if (tl_gdip.CreateBitmapFromScan0(w, h, 0, PixelFormat32bppARGB, NULL, &tmp) || tl_gdip.GetImageGraphicsContext(tmp, &g))
		goto out;
	tl_gdip.SetCompositingMode(g, 1);
	tl_gdip.SetInterpolationMode(g, interp);
	tl_gdip.DrawImageRectRectI(g, src, 0, 0, w, h, sx, sy, sw, sh, 2, NULL, NULL, NULL);
	tl_gdip.DeleteGraphics(g);
	/* Whole images are locked: libgdiplus writes a locked part back at the top left corner. */
	if (tl_gdip.BitmapLockBits(tmp, NULL, 1 /* Read */, PixelFormat32bppARGB, &b))
		goto out;
	if (!tl_gdip.BitmapLockBits(d, NULL, 3 /* ReadWrite */, PixelFormat32bppARGB, &a)) {
		for (j = 0; j < r[3]; j++)
			for (i = 0; i < r[2] * 4; i++)
				((uint8_t *)a.Scan0)[(r[1] + j) * a.Stride + r[0] * 4 + i] |= ((uint8_t *)b.Scan0)[(r[1] - y + j) * b.Stride + (r[0] - x) * 4 + i];
		ok = !tl_gdip.BitmapUnlockBits(d, &a);
	}
	tl_gdip.BitmapUnlockBits(tmp, &b);
out:
	if (tmp) tl_gdip.DisposeImage(tmp);
	return ok;
}

EXPORT BOOL StretchBlt(void *hdcDest, int x, int y, int w, int h, void *hdcSrc, int sx, int sy, int sw, int sh, uint32_t rop)
{
	void *src = tl_image_of_hdc(hdcSrc);
	int mode = stretch_mode(hdcDest, 0) == 4 ? 6 /* HighQualityBilinear */ : 5 /* NearestNeighbor */;
	if (!src)
		return 0;
	if (rop == SRCCOPY)
		return tl_draw(hdcDest, src, x, y, w, h, sx, sy, sw, sh, 255, 1, 1, mode);
	if (rop == SRCPAINT)
		return paint_or(hdcDest, x, y, w, h, src, sx, sy, sw, sh, mode);
	errno = ERROR_INVALID_PARAMETER;
	return 0;
}

EXPORT BOOL BitBlt(void *hdcDest, int x, int y, int w, int h, void *hdcSrc, int sx, int sy, uint32_t rop)
{
	return StretchBlt(hdcDest, x, y, w, h, hdcSrc, sx, sy, w, h, rop);
}

typedef struct { uint8_t BlendOp, BlendFlags, SourceConstantAlpha, AlphaFormat; } BLENDFUNCTION;

/* Source over: the source's own alpha counts when AlphaFormat has AC_SRC_ALPHA (1), and all of
 * it is scaled by SourceConstantAlpha. */
EXPORT BOOL AlphaBlend(void *hdcDest, int x, int y, int w, int h, void *hdcSrc, int sx, int sy, int sw, int sh, BLENDFUNCTION bf)
{
	return tl_draw(hdcDest, tl_image_of_hdc(hdcSrc), x, y, w, h, sx, sy, sw, sh, bf.SourceConstantAlpha, bf.AlphaFormat & 1, 0, -1);
}

/* ---- mutexes and file mappings, named within this process ---- */

static struct object {
	int mapping;
	char *name;
	pthread_t owner;
	int count;
	void *mem;
	size_t size;
	struct object *next;
} *objects;

static struct object *find_object(void *h, const char *name)
{
	struct object *o;
	for (o = objects; o; o = o->next)
		if (h ? (void *)o == h : name && o->name && !strcmp(o->name, name))
			return o;
	return NULL;
}

static struct object *new_object(int mapping, const char *name, size_t size)
{
	struct object *o = calloc(1, sizeof *o);
	if (!o || (name && !(o->name = strdup(name))) || (mapping && !(o->mem = calloc(1, size)))) {
		if (o) free(o->name);
		free(o);
		return NULL;
	}
	o->mapping = mapping;
	o->size = size;
	o->next = objects;
	return objects = o;
}

EXPORT void *CreateMutex(void *attrs, BOOL initialOwner, const char *name)
{
	struct object *o;
	pthread_mutex_lock(&lock);
	if ((o = find_object(NULL, name))) {
		errno = o->mapping ? ERROR_INVALID_HANDLE : ERROR_ALREADY_EXISTS;
		if (o->mapping) o = NULL;
	} else if ((o = new_object(0, name, 0)) && initialOwner) {
		o->owner = pthread_self();
		o->count = 1;
	}
	pthread_mutex_unlock(&lock);
	return o;
}

/* A mutex is taken when free or already this thread's (WAIT_OBJECT_0), else WAIT_TIMEOUT
 * after the timeout (INFINITE = -1); anything else is WAIT_FAILED. */
EXPORT uint32_t WaitForSingleObject(void *h, int ms)
{
	struct object *o;
	struct timespec until;
	uint32_t r = 0;
	clock_gettime(CLOCK_REALTIME, &until);
	until.tv_sec += ms / 1000;
	if ((until.tv_nsec += (long)(ms % 1000) * 1000000) >= 1000000000) {
		until.tv_sec++;
		until.tv_nsec -= 1000000000;
	}
	pthread_mutex_lock(&lock);
	if (!(o = find_object(h, NULL)) || o->mapping) {
		errno = ERROR_INVALID_HANDLE;
		r = 0xFFFFFFFF;
	} else {
		while (o->count && !pthread_equal(o->owner, pthread_self()) && r == 0)
			if (ms == 0 || (ms == -1 ? pthread_cond_wait(&released, &lock) : pthread_cond_timedwait(&released, &lock, &until)) == ETIMEDOUT)
				r = 0x102;
		if (r == 0) {
			o->owner = pthread_self();
			o->count++;
		}
	}
	pthread_mutex_unlock(&lock);
	return r;
}

/* Only mappings backed by the paging file (hFile = -1): zeroed memory of the given size. */
EXPORT void *CreateFileMapping(intptr_t hFile, void *attrs, int protect, int sizeHigh, int sizeLow, const char *name)
{
	struct object *o;
	size_t size = (size_t)(uint32_t)sizeHigh << 32 | (uint32_t)sizeLow;
	if (hFile != -1 || !size) {
		errno = hFile != -1 ? ERROR_INVALID_HANDLE : ERROR_INVALID_PARAMETER;
		return NULL;
	}
	pthread_mutex_lock(&lock);
	if ((o = find_object(NULL, name))) {
		errno = o->mapping ? ERROR_ALREADY_EXISTS : ERROR_INVALID_HANDLE;
		if (!o->mapping) o = NULL;
	} else
		o = new_object(1, name, size);
	pthread_mutex_unlock(&lock);
	return o;
}

EXPORT void *MapViewOfFile(void *h, uint32_t access, uint32_t offHigh, uint32_t offLow, uint32_t bytes)
{
	struct object *o;
	size_t off = (size_t)offHigh << 32 | offLow;
	void *p = NULL;
	pthread_mutex_lock(&lock);
	if ((o = find_object(h, NULL)) && o->mapping && off < o->size && (!bytes || off + bytes <= o->size))
		p = (char *)o->mem + off;
	pthread_mutex_unlock(&lock);
	if (!p)
		errno = ERROR_INVALID_PARAMETER;
	return p;
}
