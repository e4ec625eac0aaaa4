/* Chart tiles: decodes a KAP file's run-length packed rows through its row index table and writes
 * the tile asked for as a PNG file (load_bsb_*), renders a chart's whole tile cache
 * (preprocess_*), and the small helpers the C# side declares next to them. */
#include <dirent.h>
#include <dlfcn.h>
#include <png.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include "bsb.h"

#define TILE_RES 256		/* Chart.tile_res */
#define REDUCTION_MAX 4		/* TiledChartNode.reduction_max */

static __thread char status[1024];

typedef struct {
	bsb_header h;
	FILE *f;
	unsigned *index;	/* file offset of each row, then of the index table itself */
	unsigned char *raw, *row;
} bsb_raster;

static unsigned get32(const unsigned char *b)
{
	return (unsigned)b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3];
}

static void raster_close(bsb_raster *r)
{
	if (r->f)
		fclose(r->f);
	free(r->index);
	free(r->raw);
	free(r->row);
	bsb_free_header(&r->h);
}

/* The last 4 bytes of the file hold the offset of the index table: one big-endian offset a row. */
static const char *raster_open(bsb_raster *r, const char *fname)
{
	unsigned char b[4];
	long size;
	int i;

	memset(r, 0, sizeof *r);
	if (!bsb_read_header(fname, &r->h))
		return "not a KAP chart";
	if (!(r->f = fopen(fname, "rb")) || fseek(r->f, -4, SEEK_END) || (size = ftell(r->f)) < 0 || fread(b, 4, 1, r->f) != 1)
		return "cannot read the chart";
	r->index = malloc((r->h.height + 1) * sizeof *r->index);
	r->index[r->h.height] = get32(b);
	if (r->index[r->h.height] + 4L * r->h.height > size || fseek(r->f, r->index[r->h.height], SEEK_SET))
		return "bad row index";
	for (i = 0; i < r->h.height; i++)
		if (fread(b, 4, 1, r->f) != 1 || (r->index[i] = get32(b)) >= r->index[r->h.height])
			return "bad row index";
	r->raw = malloc(1);
	r->row = malloc(r->h.width);
	return NULL;
}

/* A row: its number (7 bits a byte, high bit set on all but the last byte), then runs: colour in
 * the top bits of the byte after the high bit, run length in the rest and in the 7 bits of each
 * following byte while the high bit is set, length 0 meaning 1 pixel; then a 0 byte. */
static int raster_row(bsb_raster *r, int y)
{
	unsigned start = r->index[y], end = y + 1 < r->h.height ? r->index[y + 1] : r->index[r->h.height];
	int shift = 7 - r->h.depth, x = 0, colour, run;
	unsigned char *p, *e;

	memset(r->row, 0, r->h.width);
	if (end <= start || !(p = realloc(r->raw, end - start)))
		return 0;
	r->raw = p;
	e = p + (end - start);
	if (fseek(r->f, start, SEEK_SET) || fread(p, end - start, 1, r->f) != 1)
		return 0;
	while (p < e && *p++ & 0x80)
		;
	while (p < e && *p) {
		colour = (*p & 0x7f) >> shift;
		run = *p & ((1 << shift) - 1);
		while (*p++ & 0x80 && p < e)
			run = run << 7 | (*p & 0x7f);
		for (run++; run-- > 0 && x < r->h.width; )
			r->row[x++] = colour;
	}
	return 1;
}

static void make_parents(const char *path)
{
	char p[4096], *s;

	snprintf(p, sizeof p, "%s", path);
	for (s = p + 1; (s = strchr(s, '/')); *s++ = '/') {
		*s = 0;
		mkdir(p, 0755);
	}
}

static int write_png(const char *fname, int w, int h, const unsigned char *rgba)
{
	png_image img = { .version = PNG_IMAGE_VERSION, .width = w, .height = h, .format = PNG_FORMAT_RGBA };
	char tmp[4200];

	make_parents(fname);
	snprintf(tmp, sizeof tmp, "%s.%lx.tmp", fname, (unsigned long)pthread_self());
	if (!png_image_write_to_file(&img, tmp, 0, rgba, 0, NULL))
		return 0;
	return rename(tmp, fname) == 0;
}

/* Unless nogl, the tile also fills the GL texture that the caller has bound, when the calling
 * thread has a current EGL context. */
static void gl_upload(int w, int h, const unsigned char *rgba)
{
	void *egl = dlopen("libEGL.so.1", RTLD_LAZY | RTLD_NOLOAD);
	void *(*current)(void), *(*proc)(const char *);
	void (*tex_image)(unsigned, int, int, int, int, int, unsigned, unsigned, const void *);

	if (!egl)
		return;
	current = (void *(*)(void))dlsym(egl, "eglGetCurrentContext");
	proc = (void *(*)(const char *))dlsym(egl, "eglGetProcAddress");
	if (current && proc && current() && (tex_image = (void (*)(unsigned, int, int, int, int, int, unsigned, unsigned, const void *))proc("glTexImage2D")))
		tex_image(0x0DE1, 0, 0x1908, w, h, 0, 0x1908, 0x1401, rgba);	/* TEXTURE_2D, RGBA, UNSIGNED_BYTE */
	dlclose(egl);
}

/* The tile of sz x sz chart pixels from offsetx, offsety, taking every scale-th pixel of every
 * scale-th row; outside the chart the tile is transparent, and apply_fade halves its alpha. */
static int load_tile(const char *name, const char *cache_name, int apply_fade, int nogl, int scale, int sz, int offsetx, int offsety)
{
	bsb_raster r;
	const char *err = raster_open(&r, name);
	int n = sz / scale, i, j, x, y;
	unsigned char *rgba, *c;

	if (err) {
		snprintf(status, sizeof status, "error %s: %s", name, err);
		raster_close(&r);
		return 0;
	}
	rgba = calloc((size_t)n * n, 4);
	for (j = 0; j < n; j++) {
		y = offsety + j * scale;
		if (y < 0 || y >= r.h.height || !raster_row(&r, y))
			continue;
		for (i = 0; i < n; i++) {
			x = offsetx + i * scale;
			if (x < 0 || x >= r.h.width)
				continue;
			c = r.h.rgb[r.row[x] & 0x7f];
			memcpy(rgba + 4 * ((size_t)j * n + i), c, 3);
			rgba[4 * ((size_t)j * n + i) + 3] = apply_fade ? c[3] / 2 : c[3];
		}
	}
	raster_close(&r);
	if (!nogl)
		gl_upload(n, n, rgba);
	i = write_png(cache_name, n, n, rgba);
	free(rgba);
	if (i)
		snprintf(status, sizeof status, "ok %s %dx%d scale %d at %d,%d", cache_name, n, n, scale, offsetx, offsety);
	else
		snprintf(status, sizeof status, "error %s: cannot write the tile", cache_name);
	return i;
}

void load_bsb_fastest(const char *name, const char *cache_name, int apply_fade, int nogl, int scale, int sz, int offsetx, int offsety)
{
	load_tile(name, cache_name, apply_fade, nogl, scale, sz, offsetx, offsety);
}

void load_bsb_tile(const char *name, const char *cache_name, int apply_fade, int nogl, int scale, int sz, int offsetx, int offsety)
{
	load_tile(name, cache_name, apply_fade, nogl, scale, sz, offsetx, offsety);
}

void load_bsb_cacheit(const char *name, const char *cache_name, int apply_fade, int nogl, int scale, int sz, int offsetx, int offsety)
{
	load_tile(name, cache_name, apply_fade, nogl, scale, sz, offsetx, offsety);
}

/* How the calling thread's last load went, into the caller's 1024-character buffer. */
void loader_status(char *s)
{
	snprintf(s, 1024, "%s", status);
}

/* Number of entries in a folder. */
int fcount(const char *name)
{
	DIR *d = opendir(name);
	struct dirent *e;
	int n = 0;

	while (d && (e = readdir(d)))
		n += strcmp(e->d_name, ".") && strcmp(e->d_name, "..");
	if (d)
		closedir(d);
	return n;
}

typedef struct { volatile int abort; } preprocess;
typedef void (*progress_cb)(void *d, float value, const char *s);

void *preprocess_new(void)
{
	return calloc(1, sizeof(preprocess));
}

void *preprocess_abort(preprocess *pp)
{
	if (pp)
		pp->abort = 1;
	return pp;
}

void *preprocess_free(preprocess *pp)
{
	free(pp);
	return NULL;
}

/* Renders every tile of the chart into <data>/Library/chart_cache/<name>_<name>_<reduction>_<x>_<y>.png
 * (the C# App.chart_path2 and TiledChartNode.tilename), coarsest level first, reporting percent
 * done; 1 when all are written, 0 when aborted or failed. The chart is the one that
 * chartcal_loadHeader read under that name, at <data>/Library/chart_source/<region>/<name>. */
int preprocess_run(preprocess *pp, const char *name, int n, progress_cb cb, void *d)
{
	const char *base = strrchr(name, '/') ? strrchr(name, '/') + 1 : name;
	char chart[4096], tile[8400], *s;
	bsb_header h;
	int r, x, y, total = 0, done = 0, size;

	pp->abort = 0;
	if (!chart_path(name, chart, sizeof chart) || !(s = strstr(chart, "/chart_source/")) || !bsb_read_header(chart, &h)) {
		cb(d, 0, "chart not found");
		return 0;
	}
	bsb_free_header(&h);
	for (r = REDUCTION_MAX; r >= 0; r--) {
		size = TILE_RES << r;
		total += ((h.width + size - 1) / size) * ((h.height + size - 1) / size);
	}
	for (r = REDUCTION_MAX; r >= 0; r--) {
		size = TILE_RES << r;
		for (y = 0; y * size < h.height; y++)
			for (x = 0; x * size < h.width; x++) {
				if (pp->abort) {
					cb(d, 100.0f * done / total, "aborted");
					return 0;
				}
				snprintf(tile, sizeof tile, "%.*s/chart_cache/%s_%s_%d_%d_%d.png", (int)(s - chart), chart, base, base, r, x, y);
				if (!load_tile(chart, tile, 0, 1, 1 << r, size, x * size, y * size)) {
					cb(d, 100.0f * done / total, status);
					return 0;
				}
				cb(d, 100.0f * ++done / total, strrchr(tile, '/') + 1);
			}
	}
	return 1;
}

/* A call the C# side makes to see that the library is linked. */
int forty_two(void)
{
	return 42;
}

/* Stands for reading bitmap parameters into the C# BSBImage. */
int forty_seven(void)
{
	return 47;
}

/* Ends the program at once (after a track reset the app asks to be restarted). */
int forty_abort(void)
{
	abort();
}
