/* Magnetic declination from the World Magnetic Model WMM2025 (NOAA NCEI / BGS, public domain).
 * The table holds the model's WMM.COF coefficients for degree n = 1..12, order m = 0..n in
 * order: g, h (nT) and their yearly change. */
#include <math.h>
#include <time.h>

#define WMM_EPOCH 2025.0
#define WMM_N 12

static const double wmm_cof[][4] = {
	{ -29351.8, 0.0, 12.0, 0.0 },
	{ -1410.8, 4545.4, 9.7, -21.5 },
	{ -2556.6, 0.0, -11.6, 0.0 },
	{ 2951.1, -3133.6, -5.2, -27.7 },
	{ 1649.3, -815.1, -8.0, -12.1 },
	{ 1361.0, 0.0, -1.3, 0.0 },
	{ -2404.1, -56.6, -4.2, 4.0 },
	{ 1243.8, 237.5, 0.4, -0.3 },
	{ 453.6, -549.5, -15.6, -4.1 },
	{ 895.0, 0.0, -1.6, 0.0 },
	{ 799.5, 278.6, -2.4, -1.1 },
	{ 55.7, -133.9, -6.0, 4.1 },
	{ -281.1, 212.0, 5.6, 1.6 },
	{ 12.1, -375.6, -7.0, -4.4 },
	{ -233.2, 0.0, 0.6, 0.0 },
	{ 368.9, 45.4, 1.4, -0.5 },
	{ 187.2, 220.2, 0.0, 2.2 },
	{ -138.7, -122.9, 0.6, 0.4 },
	{ -142.0, 43.0, 2.2, 1.7 },
	{ 20.9, 106.1, 0.9, 1.9 },
	{ 64.4, 0.0, -0.2, 0.0 },
	{ 63.8, -18.4, -0.4, 0.3 },
	{ 76.9, 16.8, 0.9, -1.6 },
	{ -115.7, 48.8, 1.2, -0.4 },
	{ -40.9, -59.8, -0.9, 0.9 },
	{ 14.9, 10.9, 0.3, 0.7 },
	{ -60.7, 72.7, 0.9, 0.9 },
	{ 79.5, 0.0, -0.0, 0.0 },
	{ -77.0, -48.9, -0.1, 0.6 },
	{ -8.8, -14.4, -0.1, 0.5 },
	{ 59.3, -1.0, 0.5, -0.8 },
	{ 15.8, 23.4, -0.1, 0.0 },
	{ 2.5, -7.4, -0.8, -1.0 },
	{ -11.1, -25.1, -0.8, 0.6 },
	{ 14.2, -2.3, 0.8, -0.2 },
	{ 23.2, 0.0, -0.1, 0.0 },
	{ 10.8, 7.1, 0.2, -0.2 },
	{ -17.5, -12.6, 0.0, 0.5 },
	{ 2.0, 11.4, 0.5, -0.4 },
	{ -21.7, -9.7, -0.1, 0.4 },
	{ 16.9, 12.7, 0.3, -0.5 },
	{ 15.0, 0.7, 0.2, -0.6 },
	{ -16.8, -5.2, -0.0, 0.3 },
	{ 0.9, 3.9, 0.2, 0.2 },
	{ 4.6, 0.0, -0.0, 0.0 },
	{ 7.8, -24.8, -0.1, -0.3 },
	{ 3.0, 12.2, 0.1, 0.3 },
	{ -0.2, 8.3, 0.3, -0.3 },
	{ -2.5, -3.3, -0.3, 0.3 },
	{ -13.1, -5.2, 0.0, 0.2 },
	{ 2.4, 7.2, 0.3, -0.1 },
	{ 8.6, -0.6, -0.1, -0.2 },
	{ -8.7, 0.8, 0.1, 0.4 },
	{ -12.9, 10.0, -0.1, 0.1 },
	{ -1.3, 0.0, 0.1, 0.0 },
	{ -6.4, 3.3, 0.0, 0.0 },
	{ 0.2, 0.0, 0.1, -0.0 },
	{ 2.0, 2.4, 0.1, -0.2 },
	{ -1.0, 5.3, -0.0, 0.1 },
	{ -0.6, -9.1, -0.3, -0.1 },
	{ -0.9, 0.4, 0.0, 0.1 },
	{ 1.5, -4.2, -0.1, 0.0 },
	{ 0.9, -3.8, -0.1, -0.1 },
	{ -2.7, 0.9, -0.0, 0.2 },
	{ -3.9, -9.1, -0.0, -0.0 },
	{ 2.9, 0.0, 0.0, 0.0 },
	{ -1.5, 0.0, -0.0, -0.0 },
	{ -2.5, 2.9, 0.0, 0.1 },
	{ 2.4, -0.6, 0.0, -0.0 },
	{ -0.6, 0.2, 0.0, 0.1 },
	{ -0.1, 0.5, -0.1, -0.0 },
	{ -0.6, -0.3, 0.0, -0.0 },
	{ -0.1, -1.2, -0.0, 0.1 },
	{ 1.1, -1.7, -0.1, -0.0 },
	{ -1.0, -2.9, -0.1, 0.0 },
	{ -0.2, -1.8, -0.1, 0.0 },
	{ 2.6, -2.3, -0.1, 0.0 },
	{ -2.0, 0.0, 0.0, 0.0 },
	{ -0.2, -1.3, 0.0, -0.0 },
	{ 0.3, 0.7, -0.0, 0.0 },
	{ 1.2, 1.0, -0.0, -0.1 },
	{ -1.3, -1.4, -0.0, 0.1 },
	{ 0.6, -0.0, -0.0, -0.0 },
	{ 0.6, 0.6, 0.1, -0.0 },
	{ 0.5, -0.1, -0.0, -0.0 },
	{ -0.1, 0.8, 0.0, 0.0 },
	{ -0.4, 0.1, 0.0, -0.0 },
	{ -0.2, -1.0, -0.1, -0.0 },
	{ -1.3, 0.1, -0.0, 0.0 },
	{ -0.7, 0.2, -0.1, -0.1 }
};

/* Declination in degrees east at geodetic lat, lon (degrees), height (km) and decimal year. */
double wmm_declination(double lat, double lon, double height, double year)
{
	const double a = 6378.137, f = 1 / 298.257223563, e2 = f * (2 - f), re = 6371.2;
	double phi = lat * M_PI / 180, lam = lon * M_PI / 180;
	double rc = a / sqrt(1 - e2 * sin(phi) * sin(phi));
	double p = (rc + height) * cos(phi), z = (rc * (1 - e2) + height) * sin(phi);
	double r = hypot(p, z), phc = asin(z / r), x = sin(phc), c = cos(phc);
	double pnm[WMM_N + 1][WMM_N + 1] = {{1}}, bx = 0, by = 0, bz = 0, dt = year - WMM_EPOCH;
	const double (*k)[4] = wmm_cof;
	int n, m;

	/* Associated Legendre functions of sin(phc), without normalisation */
	for (m = 0; m <= WMM_N; m++)
		for (n = m; n <= WMM_N; n++)
			if (n == m)
				pnm[n][m] = m ? (2 * m - 1) * c * pnm[m - 1][m - 1] : 1;
			else
				pnm[n][m] = ((2 * n - 1) * x * pnm[n - 1][m] - (n > m + 1 ? (n + m - 1) * pnm[n - 2][m] : 0)) / (n - m);
	for (n = 1; n <= WMM_N; n++) {
		double ar = pow(re / r, n + 2), s = 1;
		for (m = 0; m <= n; m++, k++) {
			double g = k[0][0] + dt * k[0][2], h = k[0][1] + dt * k[0][3];
			double cm = cos(m * lam), sm = sin(m * lam), dp;
			if (m)	/* Schmidt semi-normalisation: sqrt(2 (n-m)! / (n+m)!) */
				s /= sqrt((double)(n + m) * (n - m + 1));
			dp = ((n + m) * (n > m ? pnm[n - 1][m] : 0) - n * x * pnm[n][m]) / c;
			bx -= ar * (g * cm + h * sm) * dp * s * (m ? M_SQRT2 : 1);
			by += ar * m * (g * sm - h * cm) * pnm[n][m] * s * M_SQRT2 / c;
			bz -= (n + 1) * ar * (g * cm + h * sm) * pnm[n][m] * s * (m ? M_SQRT2 : 1);
		}
	}
	/* north and east in the geodetic frame (down is not needed) */
	return atan2(by, bx * cos(phc - phi) - bz * sin(phc - phi)) * 180 / M_PI;
}

/* The declination now at sea level, rounded to whole degrees (east positive). */
int c_declination(int lon, int lat)
{
	time_t now = time(NULL);
	struct tm t;

	gmtime_r(&now, &t);
	return (int)lround(wmm_declination(lat, lon, 0, 1900 + t.tm_year + t.tm_yday / 365.25));
}
