/* Stand-in for Windows' winmm.dll: the waveOut calls of NAudio's WaveOut. It makes no sound: it holds
   each written buffer for its play time, then hands it back done, as a sound card does. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <time.h>

typedef struct Header { char *data; uint32_t length, recorded; void *user; uint32_t flags, loops; struct Header *next; void *reserved; } Header;
typedef void (*Callback)(void *device, uint32_t message, void *instance, Header *header, void *reserved);
typedef struct Queued { Header *header; double end; struct Queued *next; } Queued;
typedef struct {
    pthread_mutex_t lock;
    pthread_cond_t changed;
    pthread_t thread;
    Queued *first, *last;
    double bytesPerSecond, end; /* when the queued sound has played */
    Callback callback;
    void *instance;
    int closing;
} Device;

static double now(void) {
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

/* Not under the lock: the callback writes the next buffer. Clears WHDR_INQUEUE, sets WHDR_DONE, sends WOM_DONE. */
static void giveBack(Device *device, Queued *queued) {
    queued->header->flags = (queued->header->flags & ~0x10) | 0x1;
    device->callback(device, 0x3BD, device->instance, queued->header, NULL);
    free(queued);
}

static void *play(void *arg) {
    Device *device = arg;
    pthread_mutex_lock(&device->lock);
    while (!device->closing) {
        Queued *queued = device->first;
        if (!queued) {
            pthread_cond_wait(&device->changed, &device->lock);
        } else if (now() < queued->end) {
            struct timespec until = { (time_t)queued->end, (long)((queued->end - (time_t)queued->end) * 1e9) };
            pthread_cond_timedwait(&device->changed, &device->lock, &until);
        } else {
            device->first = queued->next;
            pthread_mutex_unlock(&device->lock);
            giveBack(device, queued);
            pthread_mutex_lock(&device->lock);
        }
    }
    pthread_mutex_unlock(&device->lock);
    return NULL;
}

int waveOutOpen(Device **handle, void *id, const uint8_t *format, Callback callback, void *instance, uint32_t flags) {
    Device *device = *handle = calloc(1, sizeof(Device));
    pthread_mutex_init(&device->lock, NULL);
    pthread_cond_init(&device->changed, NULL);
    device->bytesPerSecond = *(const uint32_t *)(format + 8);
    device->callback = callback;
    device->instance = instance;
    return pthread_create(&device->thread, NULL, play, device);
}

int waveOutPrepareHeader(Device *device, Header *header, int size) { return 0; }

int waveOutUnprepareHeader(Device *device, Header *header, int size) { return 0; }

int waveOutWrite(Device *device, Header *header, int size) {
    Queued *queued = calloc(1, sizeof(Queued));
    queued->header = header;
    header->flags = (header->flags & ~0x1) | 0x10;
    pthread_mutex_lock(&device->lock);
    device->end = queued->end = (device->first && device->end > now() ? device->end : now()) + header->length / device->bytesPerSecond;
    *(device->first ? &device->last->next : &device->first) = queued;
    device->last = queued;
    pthread_cond_signal(&device->changed);
    pthread_mutex_unlock(&device->lock);
    return 0;
}

/* Hands every queued buffer back at once, on the caller's thread. */
int waveOutReset(Device *device) {
    pthread_mutex_lock(&device->lock);
    Queued *queued = device->first, *next;
    device->first = NULL;
    pthread_mutex_unlock(&device->lock);
    for (; queued; queued = next) {
        next = queued->next;
        giveBack(device, queued);
    }
    return 0;
}

int waveOutClose(Device *device) {
    waveOutReset(device);
    pthread_mutex_lock(&device->lock);
    device->closing = 1;
    pthread_cond_signal(&device->changed);
    pthread_mutex_unlock(&device->lock);
    pthread_join(device->thread, NULL);
    free(device);
    return 0;
}
