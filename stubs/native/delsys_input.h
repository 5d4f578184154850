/* Input of the two Delsys stand-ins (DelsysDataLink.c, DelsysApiDataLink.c): a recording of the
 * sensors of one base station, read from a text file. Lines, '#' starting a comment:
 *   emg <time in s> <one value per sensor>
 *   imu <time in s> <w x y z per sensor>
 * The first data line sets the number of sensors; lines with another count, or a time not after
 * the previous one of their kind, are left out. The stand-ins serve a frame once the clock started
 * by the managed side's start call has reached its time.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { IMU_FLOATS = 9, MAX_SENSORS = 16 };

typedef struct { double *t; float *v; int n, cap; } delsys_series_t;	/* v: n x sensors x width */
typedef struct { int sensors; delsys_series_t emg, imu; } delsys_rec_t;

static void delsys_free(delsys_rec_t *r)
{
	free(r->emg.t); free(r->emg.v); free(r->imu.t); free(r->imu.v);
	memset(r, 0, sizeof *r);
}

static void delsys_add(delsys_series_t *s, double t, const float *v, int count, int width, int sensors)
{
	if (s->n == s->cap) {
		s->cap = s->cap ? 2 * s->cap : 1024;
		s->t = realloc(s->t, s->cap * sizeof(double));
		s->v = realloc(s->v, (size_t)s->cap * sensors * width * sizeof(float));
	}
	s->t[s->n] = t;
	float *dst = s->v + (size_t)s->n++ * sensors * width;
	memset(dst, 0, sensors * width * sizeof(float));
	for (int i = 0; i < count; i++)
		dst[i / (count / sensors) * width + i % (count / sensors)] = v[i];
}

/* Returns the number of sensors, 0 when the file is missing or holds none. */
static int delsys_load(delsys_rec_t *r, const char *path)
{
	char line[4096], kind[8];
	float v[4 * MAX_SENSORS];
	FILE *f = path ? fopen(path, "r") : NULL;
	delsys_free(r);
	if (!f)
		return 0;
	while (fgets(line, sizeof line, f)) {
		char *p = line, *end;
		double t;
		int n = 0, imu;
		line[strcspn(line, "#\r\n")] = 0;
		if (sscanf(p, "%7s", kind) != 1 || (strcmp(kind, "emg") && strcmp(kind, "imu")))
			continue;
		imu = kind[0] == 'i';
		p += strspn(p, " \t") + 3;
		t = strtod(p, &end);
		if (end == p)
			continue;
		for (p = end; n < 4 * MAX_SENSORS; p = end) {
			v[n] = strtof(p, &end);
			if (end == p)
				break;
			n++;
		}
		delsys_series_t *s = imu ? &r->imu : &r->emg;
		if (imu && n % 4)
			continue;
		if (r->sensors == 0)
			r->sensors = imu ? n / 4 : n;
		if (n == 0 || n != (imu ? 4 : 1) * r->sensors || (s->n > 0 && s->t[s->n - 1] >= t))
			continue;
		delsys_add(s, t, v, n, imu ? IMU_FLOATS : 1, r->sensors);
	}
	fclose(f);
	return r->sensors;
}

static double delsys_clock(int running, const struct timespec *start, double stopped_at)
{
	struct timespec now;
	if (!running)
		return stopped_at;
	clock_gettime(CLOCK_MONOTONIC, &now);
	return (now.tv_sec - start->tv_sec) + (now.tv_nsec - start->tv_nsec) / 1e9;
}

/* Frames of s served at clock time now. */
static int delsys_served(const delsys_series_t *s, double now)
{
	int lo = 0, hi = s->n;
	while (lo < hi) {
		int mid = (lo + hi) / 2;
		if (s->t[mid] <= now)
			lo = mid + 1;
		else
			hi = mid;
	}
	return lo;
}
