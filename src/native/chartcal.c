/* KAP header reading and the chart calibration behind the C# Chart class (chartcal_*). */
#include <math.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "bsb.h"

#define HEADER_MAX (1 << 20)

typedef struct {
	bsb_header h;
	double fwd[6];		/* chart pixel x, y from projected E, N: x = f0 + f1 E + f2 N, y = f3 + f4 E + f5 N */
	double lon_c;		/* the calibration's mean longitude; longitudes are unwrapped around it */
	int npoly;
	double *poly;		/* coverage polygon in chart pixels, x, y pairs */
} chartcal;

static void *push(void *a, int n, size_t size)
{
	return (n & (n - 1)) ? a : realloc(a, (n ? 2 * n : 1) * size);
}

static void parse_line(bsb_header *h, const char *s)
{
	const char *p;
	int i, r, g, b;
	bsb_ref rf;
	double lat, lon;

	if ((!strncmp(s, "BSB/", 4) || !strncmp(s, "NOS/", 4)) && (p = strstr(s, "RA=")))
		sscanf(p, "RA=%d,%d", &h->width, &h->height);
	else if (!strncmp(s, "KNP/", 4)) {
		if ((p = strstr(s, "SC=")))
			h->scale = atof(p + 3);
		if ((p = strstr(s, "PR=")))
			h->mercator = !strncmp(p + 3, "MERCATOR", 8) && (p[11] == ',' || !p[11]);
	} else if (sscanf(s, "IFM/%d", &i) == 1)
		h->depth = i;
	else if (sscanf(s, "RGB/%d,%d,%d,%d", &i, &r, &g, &b) == 4 && i > 0 && i < 128) {
		h->rgb[i][0] = r; h->rgb[i][1] = g; h->rgb[i][2] = b; h->rgb[i][3] = 255;
	} else if (sscanf(s, "REF/%d,%lf,%lf,%lf,%lf", &i, &rf.x, &rf.y, &rf.lat, &rf.lon) == 5) {
		h->ref = push(h->ref, h->nref, sizeof *h->ref);
		h->ref[h->nref++] = rf;
	} else if (sscanf(s, "PLY/%d,%lf,%lf", &i, &lat, &lon) == 3) {
		h->ply = push(h->ply, h->nply, 2 * sizeof *h->ply);
		h->ply[2 * h->nply] = lat;
		h->ply[2 * h->nply++ + 1] = lon;
	}
}

/* The text header runs to <Control-Z>; a line that starts with blanks continues the one before. */
int bsb_read_header(const char *fname, bsb_header *h)
{
	FILE *f = fopen(fname, "rb");
	char *text, *line, *s, *e;
	int c, n = 0;

	memset(h, 0, sizeof *h);
	if (!f)
		return 0;
	text = malloc(HEADER_MAX + 1);
	while ((c = fgetc(f)) != EOF && c != 0x1a && n < HEADER_MAX)
		text[n++] = c;
	fclose(f);
	text[n] = 0;
	if (c == 0x1a) {
		line = calloc(1, n + 1);
		for (s = text; *s; s = e + strspn(e, "\r\n")) {
			e = s + strcspn(s, "\r\n");
			if (*s == ' ' || *s == '\t') {
				s += strspn(s, " \t");
				strcat(line, ",");
			} else {
				parse_line(h, line);
				*line = 0;
			}
			strncat(line, s, e - s);
		}
		parse_line(h, line);
		free(line);
	}
	free(text);
	if (c == 0x1a && h->width > 0 && h->height > 0 && h->depth >= 1 && h->depth <= 7 && h->nref >= 3)
		return 1;
	bsb_free_header(h);
	return 0;
}

void bsb_free_header(bsb_header *h)
{
	free(h->ref);
	free(h->ply);
	h->ref = NULL;
	h->ply = NULL;
	h->nref = h->nply = 0;
}

/* Charts whose header has been read, so that preprocess_run can find a chart by its name. */
typedef struct known { struct known *next; char path[]; } known;
static known *charts;
static pthread_mutex_t charts_lock = PTHREAD_MUTEX_INITIALIZER;

static const char *base_name(const char *path)
{
	const char *s = strrchr(path, '/');
	return s ? s + 1 : path;
}

static void chart_remember(const char *path)
{
	known *k;

	pthread_mutex_lock(&charts_lock);
	for (k = charts; k && strcmp(k->path, path); k = k->next)
		;
	if (!k && (k = malloc(sizeof *k + strlen(path) + 1))) {
		strcpy(k->path, path);
		k->next = charts;
		charts = k;
	}
	pthread_mutex_unlock(&charts_lock);
}

int chart_path(const char *name, char *path, size_t size)
{
	known *k;

	pthread_mutex_lock(&charts_lock);
	for (k = charts; k && strcasecmp(base_name(k->path), base_name(name)); k = k->next)
		;
	snprintf(path, size, "%s", k ? k->path : name);
	pthread_mutex_unlock(&charts_lock);
	return k != NULL || strchr(name, '/') != NULL;
}

/* Projected coordinates: E is the longitude, N the Mercator ordinate in degrees (or the
 * latitude on other projections). */
static double unwrap(double lon, double around)
{
	return lon - 360 * floor((lon - around + 180) / 360);
}

static double proj_n(const chartcal *cc, double lat)
{
	return cc->h.mercator ? log(tan(M_PI / 4 + lat * M_PI / 360)) * 180 / M_PI : lat;
}

static double unproj_n(const chartcal *cc, double n)
{
	return cc->h.mercator ? atan(sinh(n * M_PI / 180)) * 180 / M_PI : n;
}

static double det3(const double m[3][3])
{
	return m[0][0] * (m[1][1] * m[2][2] - m[1][2] * m[2][1])
		- m[0][1] * (m[1][0] * m[2][2] - m[1][2] * m[2][0])
		+ m[0][2] * (m[1][0] * m[2][1] - m[1][1] * m[2][0]);
}

void *chartcal_new(void)
{
	return calloc(1, sizeof(chartcal));
}

int chartcal_loadHeader(chartcal *cc, const char *fname)
{
	bsb_free_header(&cc->h);
	if (!bsb_read_header(fname, &cc->h))
		return 0;
	chart_remember(fname);
	return 1;
}

/* Least-squares fit of chart pixels to projected coordinates over the REF points. */
void chartcal_calibrateChart(chartcal *cc)
{
	double m[3][3] = {{0}}, rx[3] = {0}, ry[3] = {0}, t[3][3], d;
	int i, j, k;

	for (i = 0, cc->lon_c = 0; i < cc->h.nref; i++)
		cc->lon_c += unwrap(cc->h.ref[i].lon, cc->h.ref[0].lon) / cc->h.nref;
	for (i = 0; i < cc->h.nref; i++) {
		bsb_ref *r = &cc->h.ref[i];
		double v[3] = { 1, unwrap(r->lon, cc->lon_c), proj_n(cc, r->lat) };
		for (j = 0; j < 3; j++) {
			for (k = 0; k < 3; k++)
				m[j][k] += v[j] * v[k];
			rx[j] += v[j] * r->x;
			ry[j] += v[j] * r->y;
		}
	}
	d = det3(m);
	for (k = 0; k < 3; k++) {
		memcpy(t, m, sizeof t);
		for (j = 0; j < 3; j++)
			t[j][k] = rx[j];
		cc->fwd[k] = det3(t) / d;
		for (j = 0; j < 3; j++)
			t[j][k] = ry[j];
		cc->fwd[3 + k] = det3(t) / d;
	}
}

void chartcal_chartPixelForLl(chartcal *cc, double lat, double lon, double *px, double *py)
{
	double e = unwrap(lon, cc->lon_c), n = proj_n(cc, lat);

	*px = cc->fwd[0] + cc->fwd[1] * e + cc->fwd[2] * n;
	*py = cc->fwd[3] + cc->fwd[4] * e + cc->fwd[5] * n;
}

void chartcal_llForChartPixel(chartcal *cc, double px, double py, double *lat, double *lon)
{
	const double *f = cc->fwd;
	double x = px - f[0], y = py - f[3], d = f[1] * f[5] - f[2] * f[4];

	*lon = unwrap((f[5] * x - f[2] * y) / d, 0);
	*lat = unproj_n(cc, (f[1] * y - f[4] * x) / d);
}

/* The coverage polygon in chart pixels: the PLY points, or the raster's edge without them. */
void chartcal_convert(chartcal *cc)
{
	int i;

	free(cc->poly);
	cc->npoly = cc->h.nply >= 3 ? cc->h.nply : 4;
	cc->poly = malloc(2 * cc->npoly * sizeof *cc->poly);
	for (i = 0; i < cc->npoly; i++) {
		if (cc->h.nply >= 3)
			chartcal_chartPixelForLl(cc, cc->h.ply[2 * i], cc->h.ply[2 * i + 1], &cc->poly[2 * i], &cc->poly[2 * i + 1]);
		else {
			cc->poly[2 * i] = (i == 1 || i == 2) ? cc->h.width : 0;
			cc->poly[2 * i + 1] = i >= 2 ? cc->h.height : 0;
		}
	}
}

void chartcal_pixDimesions(chartcal *cc, int *w, int *h)
{
	*w = cc->h.width;
	*h = cc->h.height;
}

void chartcal_chartScale(chartcal *cc, float *scale)
{
	*scale = cc->h.scale;
}

static int in_poly(const chartcal *cc, double x, double y)
{
	int i, j, in = 0;
	const double *p = cc->poly;

	for (i = 0, j = cc->npoly - 1; i < cc->npoly; j = i++)
		if ((p[2 * i + 1] > y) != (p[2 * j + 1] > y)
		    && x < p[2 * i] + (y - p[2 * i + 1]) * (p[2 * j] - p[2 * i]) / (p[2 * j + 1] - p[2 * i + 1]))
			in = !in;
	return in;
}

int chartcal_llInPoly(chartcal *cc, double lat, double lon)
{
	double x, y;

	chartcal_chartPixelForLl(cc, lat, lon, &x, &y);
	return in_poly(cc, x, y);
}

/* True when every corner of c2's coverage lies inside cc's coverage. */
int chartcal_fullyContains(chartcal *cc, chartcal *c2)
{
	double lat, lon;
	int i;

	for (i = 0; i < c2->npoly; i++) {
		chartcal_llForChartPixel(c2, c2->poly[2 * i], c2->poly[2 * i + 1], &lat, &lon);
		if (!chartcal_llInPoly(cc, lat, lon))
			return 0;
	}
	return 1;
}
