/* Stand-in for the DelsysApiDataLink vendor library (libDelsysApiDataLink.so) and the EMG/IMU
 * sensors behind it, with the entry points that EvroLin's DelsysApiDataLinkNative calls (cdecl, C
 * bool as int). There are no sensors to pair: they and their frames come from the recording
 * (delsys_input.h) in the file named by the environment variable DELSYS_API_INPUT, read each time
 * the managed side connects the sensors, once the singleton is initialised. Data kind 1 is IMU
 * (w x y z), 2 is EMG (one value); frame numbers and the clock start from 0 at each start of
 * streaming, and frame times are the recording's, given in nanoseconds.
 */
#include <pthread.h>
#include <stdint.h>
#include "delsys_input.h"

enum { KIND_IMU = 1, KIND_EMG = 2 };

static struct {
	pthread_mutex_t lock;
	delsys_rec_t rec;
	int initialised, running;
	struct timespec start;
	double stopped_at;
} g = { PTHREAD_MUTEX_INITIALIZER };

void *getDelsysApiSingleton(void)
{
	return &g;
}

int callInitializeSingleton(void)
{
	g.initialised = 1;
	return 1;
}

int callConnectSensorsSingleton(void)
{
	pthread_mutex_lock(&g.lock);
	if (g.initialised && !g.running)
		delsys_load(&g.rec, getenv("DELSYS_API_INPUT"));
	pthread_mutex_unlock(&g.lock);
	return g.rec.sensors;
}

int callGetNumberOfSensorsSingleton(void)
{
	return g.rec.sensors;
}

int callStartStreamingSingleton(void)
{
	pthread_mutex_lock(&g.lock);
	if (g.initialised) {
		g.running = 1;
		clock_gettime(CLOCK_MONOTONIC, &g.start);
	}
	pthread_mutex_unlock(&g.lock);
	return g.initialised;
}

int callStopStreamingSingleton(void)
{
	pthread_mutex_lock(&g.lock);
	g.stopped_at = delsys_clock(g.running, &g.start, g.stopped_at);
	g.running = 0;
	pthread_mutex_unlock(&g.lock);
	return 1;
}

static delsys_series_t *series(int sensor, int kind)
{
	if (sensor < 0 || sensor >= g.rec.sensors)
		return NULL;
	return kind == KIND_IMU ? &g.rec.imu : kind == KIND_EMG ? &g.rec.emg : NULL;
}

int callGetNumberOfFramesSingleton(int sensor, int kind)
{
	pthread_mutex_lock(&g.lock);
	delsys_series_t *s = series(sensor, kind);
	int n = s ? delsys_served(s, delsys_clock(g.running, &g.start, g.stopped_at)) : 0;
	pthread_mutex_unlock(&g.lock);
	return n;
}

int callGetSpecificFrameSingleton(int sensor, int frame, int kind, uint64_t *ns, float *values)
{
	pthread_mutex_lock(&g.lock);
	delsys_series_t *s = series(sensor, kind);
	int ok = s && frame >= 0 && frame < delsys_served(s, delsys_clock(g.running, &g.start, g.stopped_at));
	if (ok) {
		int width = kind == KIND_IMU ? IMU_FLOATS : 1;
		*ns = (uint64_t)(s->t[frame] * 1e9 + 0.5);
		memcpy(values, s->v + ((size_t)frame * g.rec.sensors + sensor) * width, (kind == KIND_IMU ? 4 : 1) * sizeof(float));
	}
	pthread_mutex_unlock(&g.lock);
	return ok;
}
