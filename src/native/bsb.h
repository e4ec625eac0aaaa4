/* The app's native chart library, reached from C# through DllImport("__Internal"): BSB/KAP raster
 * charts (text header, calibration, tiles, tile cache pre-processing) and magnetic declination. */
#ifndef NAVCHART_BSB_H
#define NAVCHART_BSB_H

#include <stddef.h>

typedef struct { double x, y, lat, lon; } bsb_ref;

typedef struct {
	int width, height, depth;	/* RA= and IFM/ */
	float scale;			/* KNP/SC= */
	int mercator;			/* KNP/PR=MERCATOR */
	int nref, nply;
	bsb_ref *ref;			/* REF/ calibration points */
	double *ply;			/* PLY/ coverage polygon, lat, lon pairs */
	unsigned char rgb[128][4];	/* RGB/ palette as RGBA; alpha 0 where a colour is not defined */
} bsb_header;

/* Reads a KAP file's text header; 0 if the file is not a KAP chart. */
int bsb_read_header(const char *fname, bsb_header *h);
void bsb_free_header(bsb_header *h);

/* Path of a chart whose header chartcal_loadHeader has read, by file name (or name itself). */
int chart_path(const char *name, char *path, size_t size);

#endif
