/* Stand-in for the XIO_IWS2 vendor library (libXIO_IWS2.so) and the wireless motion sensors behind
 * it, with the entry points that EvroLin's Sensor_IWS2Native calls (cdecl, C bool as int).
 * There is no radio: the sensors and what they stream come from the text file named by the
 * environment variable XIO_IWS2_INPUT, read each time the managed side looks for sensors
 * (callConnectSensors). Lines, '#' starting a comment:
 *   sensor <name> <wifi|usb>
 *   <name> <quat|acc|mag|temp|batt|rssi> <timestamp in us> <w x y z | x y z | value>
 * Frames of one sensor and type come in rising timestamp order. The device clock starts from 0 at
 * each callStartStreaming and stops at callStopStreaming; a frame is served, with its timestamp,
 * once the clock has reached it. A type streams once callSetFrequencies has set its rate to 50,
 * 100, 200 or 400 Hz (0..3 is taken as a position in that list, other values go to the nearest
 * rate), and then serves the first frame of each 1/rate slot only. callSetProperty takes
 * IgnoreMagnetometer, and the property after it (orientation calibration, refused while the
 * magnetometer is used): each connected sensor's current quaternion becomes the reference that
 * later quaternions are given relative to.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { NTYPES = 6, MAXSENSORS = 32, WIFI = 2, USB = 4, IGNORE_MAGNETOMETER = 21, CALIBRATE_ORIENTATION = 22 };
static const char *type_names[NTYPES] = { "quat", "acc", "mag", "temp", "batt", "rssi" };
static const int widths[NTYPES] = { 4, 3, 3, 1, 1, 1 };
static const int rates[] = { 50, 100, 200, 400 };

typedef struct { uint64_t ts; float v[4]; } frame_t;
typedef struct { frame_t *f; int n, cap; } series_t;
typedef struct {
	char name[64];
	int link;
	series_t s[NTYPES];
	float ref[4];
	int has_ref;
} sensor_t;

static struct {
	pthread_mutex_t lock;
	sensor_t sensors[MAXSENSORS];
	int nsensors;
	int connected[MAXSENSORS];	/* indices into sensors, in connection order */
	int nconnected;
	int rate[NTYPES];		/* 0: off */
	int ignore_magnetometer;
	int streaming;
	struct timespec start;
	uint64_t stopped_at;
} g = { PTHREAD_MUTEX_INITIALIZER };

static uint64_t clock_us(void)
{
	struct timespec now;
	if (!g.streaming)
		return g.stopped_at;
	clock_gettime(CLOCK_MONOTONIC, &now);
	return (uint64_t)(now.tv_sec - g.start.tv_sec) * 1000000u + (now.tv_nsec - g.start.tv_nsec) / 1000;
}

static void clear(void)
{
	for (int i = 0; i < g.nsensors; i++)
		for (int t = 0; t < NTYPES; t++)
			free(g.sensors[i].s[t].f);
	memset(g.sensors, 0, sizeof g.sensors);
	g.nsensors = g.nconnected = g.streaming = 0;
	g.stopped_at = 0;
	memset(g.rate, 0, sizeof g.rate);
}

static sensor_t *find(const char *name, int link)
{
	for (int i = 0; i < g.nsensors; i++)
		if (name && strcmp(g.sensors[i].name, name) == 0 && (link == 0 || g.sensors[i].link == link))
			return &g.sensors[i];
	return NULL;
}

static void load(const char *path)
{
	char line[512], name[64], word[16], link[16];
	FILE *f = path ? fopen(path, "r") : NULL;
	clear();
	if (!f)
		return;
	while (fgets(line, sizeof line, f)) {
		unsigned long long ts;
		float v[4];
		int n, t;
		sensor_t *s;
		line[strcspn(line, "#\r\n")] = 0;
		if (sscanf(line, "%15s %63s %15s", word, name, link) == 3 && strcmp(word, "sensor") == 0) {
			if (g.nsensors < MAXSENSORS && !find(name, 0)) {
				s = &g.sensors[g.nsensors++];
				strcpy(s->name, name);
				s->link = strcmp(link, "usb") == 0 ? USB : WIFI;
			}
			continue;
		}
		n = sscanf(line, "%63s %15s %llu %f %f %f %f", name, word, &ts, &v[0], &v[1], &v[2], &v[3]);
		for (t = 0; t < NTYPES && (n < 3 || strcmp(word, type_names[t]) != 0); t++)
			;
		if (t == NTYPES || n != 3 + widths[t] || !(s = find(name, 0)))
			continue;
		series_t *se = &s->s[t];
		if (se->n > 0 && se->f[se->n - 1].ts >= ts)
			continue;
		if (se->n == se->cap) {
			se->cap = se->cap ? 2 * se->cap : 256;
			se->f = realloc(se->f, se->cap * sizeof(frame_t));
		}
		se->f[se->n].ts = ts;
		memcpy(se->f[se->n++].v, v, sizeof v);
	}
	fclose(f);
}

static series_t *series(int sensor, int type)
{
	if (sensor < 0 || sensor >= g.nconnected || type < 0 || type >= NTYPES)
		return NULL;
	return &g.sensors[g.connected[sensor]].s[type];
}

/* Frame i is served when its type is on, the clock has reached it and it opens its 1/rate slot. */
static int served(const series_t *se, int type, int i, uint64_t now)
{
	uint64_t r = g.rate[type];
	if (r == 0 || se->f[i].ts > now)
		return 0;
	return i == 0 || se->f[i - 1].ts * r / 1000000 < se->f[i].ts * r / 1000000;
}

static int latest_quaternion(sensor_t *s, float q[4])
{
	series_t *se = &s->s[0];
	uint64_t now = clock_us();
	for (int i = se->n - 1; i >= 0; i--)
		if (served(se, 0, i, now)) {
			memcpy(q, se->f[i].v, 4 * sizeof(float));
			return 1;
		}
	if (se->n == 0)
		return 0;
	memcpy(q, se->f[0].v, 4 * sizeof(float));
	return 1;
}

void *getXIO_IWS2Singleton(void)
{
	return &g;
}

/* Looks for the sensors on one link and connects them all; returns how many. */
int callConnectSensors(void *h, int link)
{
	pthread_mutex_lock(&g.lock);
	load(getenv("XIO_IWS2_INPUT"));
	for (int i = 0; i < g.nsensors; i++)
		if (g.sensors[i].link == link)
			g.connected[g.nconnected++] = i;
	int n = g.nconnected;
	pthread_mutex_unlock(&g.lock);
	return n;
}

/* Name of the index-th connected sensor of that link. */
const char *callGetSensorName(void *h, int index, int link)
{
	const char *name = NULL;
	pthread_mutex_lock(&g.lock);
	for (int i = 0; i < g.nconnected; i++)
		if (g.sensors[g.connected[i]].link == link && index-- == 0) {
			name = g.sensors[g.connected[i]].name;
			break;
		}
	pthread_mutex_unlock(&g.lock);
	return name;
}

static int connected_index(const char *name, int link)
{
	sensor_t *s = find(name, link);
	for (int i = 0; i < g.nconnected; i++)
		if (&g.sensors[g.connected[i]] == s)
			return i;
	return -1;
}

int callConnectSpecificSensor(void *h, int link, const char *name)
{
	int ret = -1;
	pthread_mutex_lock(&g.lock);
	sensor_t *s = find(name, link);
	if (s && connected_index(name, link) < 0)
		g.connected[g.nconnected++] = (int)(s - g.sensors);
	if (s)
		ret = 0;
	pthread_mutex_unlock(&g.lock);
	return ret;
}

int callDisconnectSpecificSensor(void *h, int link, const char *name)
{
	pthread_mutex_lock(&g.lock);
	int i = connected_index(name, link);
	if (i >= 0) {
		memmove(&g.connected[i], &g.connected[i + 1], (g.nconnected - i - 1) * sizeof(int));
		g.nconnected--;
	}
	pthread_mutex_unlock(&g.lock);
	return i >= 0 ? 0 : -1;
}

int callGetSensorIndex(void *h, const char *name, int link)
{
	pthread_mutex_lock(&g.lock);
	int i = connected_index(name, link);
	pthread_mutex_unlock(&g.lock);
	return i;
}

int callGetNumberOfSensors(void *h, int link)
{
	int n = 0;
	pthread_mutex_lock(&g.lock);
	for (int i = 0; i < g.nconnected; i++)
		n += g.sensors[g.connected[i]].link == link;
	pthread_mutex_unlock(&g.lock);
	return n;
}

void callStartStreaming(void *h, int isWifi)
{
	pthread_mutex_lock(&g.lock);
	g.streaming = 1;
	clock_gettime(CLOCK_MONOTONIC, &g.start);
	pthread_mutex_unlock(&g.lock);
}

int callStopStreaming(void *h)
{
	pthread_mutex_lock(&g.lock);
	g.stopped_at = clock_us();
	g.streaming = 0;
	pthread_mutex_unlock(&g.lock);
	return 1;
}

uint64_t callGetLatestTimestamp(void *h, int sensor, int type)
{
	uint64_t ts = 0, now;
	pthread_mutex_lock(&g.lock);
	series_t *se = series(sensor, type);
	now = clock_us();
	for (int i = se ? se->n - 1 : -1; i >= 0; i--)
		if (served(se, type, i, now)) {
			ts = se->f[i].ts;
			break;
		}
	pthread_mutex_unlock(&g.lock);
	return ts;
}

/* First served timestamp in [start, end], 0 when there is none. */
uint64_t callGetNextTimestamp(void *h, int sensor, int type, uint64_t start, uint64_t end)
{
	uint64_t ts = 0, now;
	pthread_mutex_lock(&g.lock);
	series_t *se = series(sensor, type);
	now = clock_us();
	for (int i = 0; se && i < se->n && se->f[i].ts <= end; i++)
		if (se->f[i].ts >= start && served(se, type, i, now)) {
			ts = se->f[i].ts;
			break;
		}
	pthread_mutex_unlock(&g.lock);
	return ts;
}

int callGetSpecificFrame(void *h, int sensor, uint64_t ts, int type, uint64_t *out_ts, float *values)
{
	int ok = 0;
	pthread_mutex_lock(&g.lock);
	series_t *se = series(sensor, type);
	uint64_t now = clock_us();
	for (int i = 0; se && i < se->n && !ok; i++) {
		if (se->f[i].ts != ts || !served(se, type, i, now))
			continue;
		const float *v = se->f[i].v;
		sensor_t *s = &g.sensors[g.connected[sensor]];
		*out_ts = ts;
		memcpy(values, v, widths[type] * sizeof(float));
		if (type == 0 && s->has_ref) {
			/* conj(ref) * q */
			float w = s->ref[0], x = -s->ref[1], y = -s->ref[2], z = -s->ref[3];
			values[0] = w * v[0] - x * v[1] - y * v[2] - z * v[3];
			values[1] = w * v[1] + x * v[0] + y * v[3] - z * v[2];
			values[2] = w * v[2] - x * v[3] + y * v[0] + z * v[1];
			values[3] = w * v[3] + x * v[2] - y * v[1] + z * v[0];
		}
		ok = 1;
	}
	pthread_mutex_unlock(&g.lock);
	return ok;
}

/* Returns the rate applied, -1 for an unknown type or a negative request. */
int callSetFrequencies(void *h, int type, int frequency)
{
	int r = -1;
	if (type < 0 || type >= NTYPES || frequency < 0)
		return -1;
	if (frequency < 4)
		r = rates[frequency];
	else
		for (int i = 0; i < 4; i++)
			if (r < 0 || abs(rates[i] - frequency) < abs(r - frequency))
				r = rates[i];
	pthread_mutex_lock(&g.lock);
	g.rate[type] = r;
	pthread_mutex_unlock(&g.lock);
	return r;
}

int callSetProperty(void *h, int property, int value)
{
	int ok = 0;
	pthread_mutex_lock(&g.lock);
	if (property == IGNORE_MAGNETOMETER) {
		g.ignore_magnetometer = value;
		for (int i = 0; !value && i < g.nsensors; i++)
			g.sensors[i].has_ref = 0;
		ok = 1;
	} else if (property == CALIBRATE_ORIENTATION && value && g.ignore_magnetometer) {
		for (int i = 0; i < g.nconnected; i++) {
			sensor_t *s = &g.sensors[g.connected[i]];
			s->has_ref = latest_quaternion(s, s->ref);
			ok |= s->has_ref;
		}
	}
	pthread_mutex_unlock(&g.lock);
	return ok;
}
