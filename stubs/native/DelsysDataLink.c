/* Stand-in for the DelsysDataLink vendor library (libDelsysDataLink.so) and the EMG/IMU sensors of
 * its base station, with the entry points that EvroLin's DelsysDataLinkNative calls (cdecl, C bool
 * as int). There is no base station: the sensors and their frames come from the recording
 * (delsys_input.h) in the file named by the environment variable DELSYS_INPUT, read each time the
 * managed side updates the sensors' status, once callInit has been called. Channel i is sensor
 * i + 1 for EMG (one value a frame) and IMU (nine floats a frame, w x y z first, the rest 0). Frame
 * numbers and the clock start from 0 at callStartReadingData; frame times are the recording's, in
 * seconds (and in microseconds through the pointer argument).
 */
#include <pthread.h>
#include <stdint.h>
#include "delsys_input.h"

static struct {
	pthread_mutex_t lock;
	delsys_rec_t rec;
	int initialised, running;
	struct timespec start;
	double stopped_at;
} g = { PTHREAD_MUTEX_INITIALIZER };

static const float no_frame[IMU_FLOATS];

void *getDelsysDataLinkSingleton(void)
{
	return &g;
}

/* The configuration file is the base station's; the stand-in has no settings to take from it. */
int callInit(void *h, const char *configFile)
{
	pthread_mutex_lock(&g.lock);
	g.initialised = 1;
	pthread_mutex_unlock(&g.lock);
	return 0;
}

int callSetMode(void *h, int mode)
{
	return g.initialised;
}

void callUpdateSensorsStatus(void *h)
{
	pthread_mutex_lock(&g.lock);
	if (g.initialised && !g.running)
		delsys_load(&g.rec, getenv("DELSYS_INPUT"));
	pthread_mutex_unlock(&g.lock);
}

int callGetNumChannelsIMU(void *h)
{
	return g.rec.sensors;
}

int callGetNumChannelsEMG(void *h)
{
	return g.rec.sensors;
}

int callStartReadingData(void *h)
{
	pthread_mutex_lock(&g.lock);
	int ret = g.initialised ? 0 : -1;
	if (g.initialised) {
		g.running = 1;
		clock_gettime(CLOCK_MONOTONIC, &g.start);
	}
	pthread_mutex_unlock(&g.lock);
	return ret;
}

int callStopReadingData(void *h)
{
	pthread_mutex_lock(&g.lock);
	g.stopped_at = delsys_clock(g.running, &g.start, g.stopped_at);
	g.running = 0;
	pthread_mutex_unlock(&g.lock);
	return 0;
}

static int frames(delsys_series_t *s)
{
	pthread_mutex_lock(&g.lock);
	int n = delsys_served(s, delsys_clock(g.running, &g.start, g.stopped_at));
	pthread_mutex_unlock(&g.lock);
	return n;
}

int callGetNumFrames(void *h)
{
	return frames(&g.rec.emg);
}

int callGetNumFramesIMU(void *h)
{
	return frames(&g.rec.imu);
}

float callGetValue(void *h, int channel, int frame)
{
	float v = 0;
	pthread_mutex_lock(&g.lock);
	if (channel >= 0 && channel < g.rec.sensors && frame >= 0 && frame < g.rec.emg.n)
		v = g.rec.emg.v[(size_t)frame * g.rec.sensors + channel];
	pthread_mutex_unlock(&g.lock);
	return v;
}

const float *callGetValueIMU(void *h, int channel, int frame)
{
	const float *v = no_frame;
	pthread_mutex_lock(&g.lock);
	if (channel >= 0 && channel < g.rec.sensors && frame >= 0 && frame < g.rec.imu.n)
		v = g.rec.imu.v + ((size_t)frame * g.rec.sensors + channel) * IMU_FLOATS;
	pthread_mutex_unlock(&g.lock);
	return v;
}

static double frame_time(delsys_series_t *s, int frame, int64_t *us)
{
	double t = -1;
	pthread_mutex_lock(&g.lock);
	if (frame >= 0 && frame < s->n) {
		t = s->t[frame];
		*us = (int64_t)(t * 1e6 + 0.5);
	}
	pthread_mutex_unlock(&g.lock);
	return t;
}

double callGetTime(void *h, int frame, int64_t *us)
{
	return frame_time(&g.rec.emg, frame, us);
}

double callGetTimeIMU(void *h, int frame, int64_t *us)
{
	return frame_time(&g.rec.imu, frame, us);
}
