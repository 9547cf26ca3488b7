/* Stand-in for ESRI's projection engine (pe.dll): the two geodesic calls ArcMapNav makes, handing
 * on to PROJ's geodesic functions. Angles are in radians, distances in metres. */
#include <math.h>
#include <geodesic.h>

#define DEG (180.0 / M_PI)

static void init(struct geod_geodesic *g, double a, double e)
{
    geod_init(g, a, 1.0 - sqrt(1.0 - e * e));
}

void pe_geodesic_distance(double a, double e, double lon1, double lat1, double lon2, double lat2,
                          double *distance, double *azimuth_forward, double *azimuth_back)
{
    struct geod_geodesic g;
    double azi1, azi2;
    init(&g, a, e);
    geod_inverse(&g, lat1 * DEG, lon1 * DEG, lat2 * DEG, lon2 * DEG, distance, &azi1, &azi2);
    *azimuth_forward = azi1 / DEG;
    *azimuth_back = (azi2 > 0 ? azi2 - 180.0 : azi2 + 180.0) / DEG;
}

void pe_geodesic_coordinate(double a, double e, double lon1, double lat1, double distance,
                            double azimuth, double *lon2, double *lat2)
{
    struct geod_geodesic g;
    init(&g, a, e);
    geod_direct(&g, lat1 * DEG, lon1 * DEG, azimuth * DEG, distance, lat2, lon2, 0);
    *lat2 /= DEG;
    *lon2 /= DEG;
}
