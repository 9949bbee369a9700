/* Stand-in for the TK16L controller's OS library (Windows CE coredll.dll), built as one shared
   library and reached under every name the code imports (coredll.dll, Coredll, Coredll.dll,
   kernel32.dll, user32.dll, ws2_32.dll). Each function does the plain work on this machine; the
   clock is the stand-in's own and never changes this machine's. Strings arrive as UTF-8; errors
   are left in errno, which .NET reads as the last error. */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <signal.h>
#include <spawn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/inotify.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

typedef int BOOL;
typedef intptr_t HANDLE;
#define TRUE 1
#define FALSE 0
#define STILL_ACTIVE 259
#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 258
#define WAIT_FAILED (-1)
#define INFINITE (-1)
#define CURRENT_PROCESS 66 /* pseudo handle of the calling process */

extern char **environ;

/* An event may be reached through several handles (a name, OpenEvent). */
struct event {
    int refs, manual, signaled;
    unsigned pulses;
    char name[260];
};

/* One table for every kind of handle; a handle is its index plus HANDLE_BASE, so it is never 0,
   -1 or the pseudo handle. */
enum kind { FREE, FILE_HANDLE, EVENT, NOTIFICATION, PROCESS };
struct object {
    enum kind kind;
    int fd;              /* FILE_HANDLE, NOTIFICATION */
    struct event *event; /* EVENT */
    pid_t pid;           /* PROCESS */
    int ended, status;
};
#define HANDLE_BASE 0x100
#define MAX_HANDLES 256
static struct object table[MAX_HANDLES];
static struct event events[MAX_HANDLES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t event_changed = PTHREAD_COND_INITIALIZER;

/* Takes a free slot; call with the lock held. */
static struct object *new_object(enum kind kind, HANDLE *h)
{
    for (int i = 0; i < MAX_HANDLES; i++)
        if (table[i].kind == FREE) {
            memset(&table[i], 0, sizeof table[i]);
            table[i].kind = kind;
            *h = i + HANDLE_BASE;
            return &table[i];
        }
    errno = EMFILE;
    *h = 0;
    return NULL;
}

/* The object of a handle of that kind (FREE: of any kind), or NULL; call with the lock held. */
static struct object *get(HANDLE h, enum kind kind)
{
    if (h < HANDLE_BASE || h >= HANDLE_BASE + MAX_HANDLES || table[h - HANDLE_BASE].kind == FREE
        || (kind != FREE && table[h - HANDLE_BASE].kind != kind)) {
        errno = EBADF;
        return NULL;
    }
    return &table[h - HANDLE_BASE];
}

static HANDLE add_fd(enum kind kind, int fd)
{
    HANDLE h;
    pthread_mutex_lock(&lock);
    struct object *o = new_object(kind, &h);
    if (o)
        o->fd = fd;
    else
        close(fd);
    pthread_mutex_unlock(&lock);
    return o ? h : -1;
}

static int fd_of(HANDLE h, enum kind kind)
{
    pthread_mutex_lock(&lock);
    struct object *o = get(h, kind);
    int fd = o ? o->fd : -1;
    pthread_mutex_unlock(&lock);
    return fd;
}

BOOL CloseHandle(HANDLE h)
{
    pthread_mutex_lock(&lock);
    struct object *o = get(h, FREE);
    if (o) {
        if (o->kind == FILE_HANDLE || o->kind == NOTIFICATION)
            close(o->fd);
        if (o->kind == EVENT)
            o->event->refs--;
        o->kind = FREE;
    }
    pthread_mutex_unlock(&lock);
    return o != NULL;
}

/* Milliseconds from a monotonic clock, wrapping at 32 bits. */
uint32_t GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)(ts.tv_sec * 1000ULL + ts.tv_nsec / 1000000);
}

/* ---- Files ---- */
#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define GENERIC_ALL 0x10000000u
#define OPEN_FOR_LOADER 6
#define FILE_ATTRIBUTE_READONLY 0x1
#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define FILE_ATTRIBUTE_NORMAL 0x80

int32_t CreateFile(const char *name, uint32_t access, uint32_t share, int32_t security,
                   uint32_t disposition, uint32_t flags, int32_t templateFile)
{
    /* CREATE_NEW 1, CREATE_ALWAYS 2, OPEN_EXISTING 3, OPEN_ALWAYS 4, TRUNCATE_EXISTING 5 */
    static const int dispositions[] = { 0, O_CREAT | O_EXCL, O_CREAT | O_TRUNC, 0, O_CREAT, O_TRUNC, 0 };
    if (disposition < 1 || disposition > OPEN_FOR_LOADER) {
        errno = EINVAL;
        return -1;
    }
    int mode = (access & GENERIC_ALL) || ((access & GENERIC_READ) && (access & GENERIC_WRITE)) ? O_RDWR
             : access & GENERIC_WRITE ? O_WRONLY : O_RDONLY;
    if (disposition == OPEN_FOR_LOADER)
        mode = O_RDONLY;
    int fd = open(name, mode | dispositions[disposition] | O_CLOEXEC, 0666);
    return fd < 0 ? -1 : (int32_t)add_fd(FILE_HANDLE, fd);
}

BOOL ReadFile(HANDLE h, void *buffer, int32_t count, int32_t *done, void *overlapped)
{
    ssize_t n = read(fd_of(h, FILE_HANDLE), buffer, count);
    *done = n < 0 ? 0 : (int32_t)n;
    return n >= 0;
}

BOOL WriteFile(HANDLE h, const void *buffer, int32_t count, int32_t *done, void *overlapped)
{
    ssize_t n = write(fd_of(h, FILE_HANDLE), buffer, count);
    *done = n < 0 ? 0 : (int32_t)n;
    return n >= 0;
}

/* FILE_BEGIN, FILE_CURRENT and FILE_END are SEEK_SET, SEEK_CUR and SEEK_END. */
int32_t SetFilePointer(HANDLE h, int32_t distance, int32_t *distanceHigh, uint32_t method)
{
    return (int32_t)lseek(fd_of(h, FILE_HANDLE), distance, method);
}

int32_t GetFileSize(HANDLE h, int32_t *sizeHigh)
{
    struct stat st;
    if (fstat(fd_of(h, FILE_HANDLE), &st) < 0)
        return -1;
    if (sizeHigh)
        *sizeHigh = (int32_t)(st.st_size >> 32);
    return (int32_t)st.st_size;
}

BOOL FlushFileBuffers(HANDLE h)
{
    return fsync(fd_of(h, FILE_HANDLE)) == 0;
}

BOOL SetEndOfFile(HANDLE h)
{
    int fd = fd_of(h, FILE_HANDLE);
    off_t position = lseek(fd, 0, SEEK_CUR);
    return position >= 0 && ftruncate(fd, position) == 0;
}

uint32_t GetFileAttributes(const char *name)
{
    struct stat st;
    if (stat(name, &st) < 0)
        return 0xFFFFFFFF;
    uint32_t attributes = S_ISDIR(st.st_mode) ? FILE_ATTRIBUTE_DIRECTORY : 0;
    if (!(st.st_mode & S_IWUSR))
        attributes |= FILE_ATTRIBUTE_READONLY;
    return attributes ? attributes : FILE_ATTRIBUTE_NORMAL;
}

BOOL SetFileAttributes(const char *name, uint32_t attributes)
{
    struct stat st;
    if (stat(name, &st) < 0)
        return FALSE;
    mode_t mode = attributes & FILE_ATTRIBUTE_READONLY ? st.st_mode & ~0222 : st.st_mode | S_IWUSR;
    return chmod(name, mode & 07777) == 0;
}

/* The stand-in controller has no message table. */
int32_t FormatMessageW(uint32_t flags, int32_t source, int32_t messageId, int32_t languageId,
                       void **buffer, int32_t size, int32_t *arguments)
{
    *buffer = NULL;
    return 0;
}

/* ---- Clock and time zone ---- */
struct systemtime { uint16_t year, month, dayOfWeek, day, hour, minute, second, milliseconds; };
struct time_zone_information {
    int32_t bias;
    uint16_t standardName[32];
    struct systemtime standardDate;
    int32_t standardBias;
    uint16_t daylightName[32];
    struct systemtime daylightDate;
    int32_t daylightBias;
};
#define TIME_ZONE_ID_DAYLIGHT 2

static int64_t clock_offset;        /* the stand-in's UTC minus this machine's, in ms */
static struct time_zone_information zone;
static int daylight_time;

static int64_t machine_utc(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    return ts.tv_sec * 1000LL + ts.tv_nsec / 1000000;
}

/* Local time is UTC minus the bias, in ms. */
static int64_t local_bias(void)
{
    return (zone.bias + (daylight_time ? zone.daylightBias : 0)) * 60000LL;
}

static void to_systemtime(int64_t ms, struct systemtime *st)
{
    time_t seconds = ms / 1000;
    struct tm tm;
    gmtime_r(&seconds, &tm);
    st->year = tm.tm_year + 1900;
    st->month = tm.tm_mon + 1;
    st->dayOfWeek = tm.tm_wday;
    st->day = tm.tm_mday;
    st->hour = tm.tm_hour;
    st->minute = tm.tm_min;
    st->second = tm.tm_sec;
    st->milliseconds = ms % 1000;
}

/* Milliseconds since 1970, or -1 when the fields are no valid time from 1970 on. */
static int64_t from_systemtime(const struct systemtime *st)
{
    struct tm tm = { .tm_year = st->year - 1900, .tm_mon = st->month - 1, .tm_mday = st->day,
                     .tm_hour = st->hour, .tm_min = st->minute, .tm_sec = st->second };
    time_t seconds = timegm(&tm);
    if (st->year < 1970 || tm.tm_mon != st->month - 1 || tm.tm_mday != st->day || tm.tm_hour != st->hour
        || tm.tm_min != st->minute || tm.tm_sec != st->second || st->milliseconds > 999) {
        errno = EINVAL;
        return -1;
    }
    return seconds * 1000LL + st->milliseconds;
}

void GetSystemTime(struct systemtime *st)
{
    to_systemtime(machine_utc() + clock_offset, st);
}

BOOL SetSystemTime(const struct systemtime *st)
{
    int64_t utc = from_systemtime(st);
    if (utc < 0)
        return FALSE;
    clock_offset = utc - machine_utc();
    return TRUE;
}

void GetLocalTime(struct systemtime *st)
{
    to_systemtime(machine_utc() + clock_offset - local_bias(), st);
}

BOOL SetLocalTime(const struct systemtime *st)
{
    int64_t local = from_systemtime(st);
    if (local < 0)
        return FALSE;
    clock_offset = local + local_bias() - machine_utc();
    return TRUE;
}

void SetDaylightTime(uint32_t daylight)
{
    daylight_time = daylight != 0;
}

uint32_t GetTimeZoneInformation(struct time_zone_information *information)
{
    *information = zone;
    return daylight_time ? TIME_ZONE_ID_DAYLIGHT : 0;
}

BOOL SetTimeZoneInformation(const struct time_zone_information *information)
{
    zone = *information;
    return TRUE;
}

/* ---- Events ---- */
#define EVENT_PULSE 1
#define EVENT_RESET 2
#define EVENT_SET 3

/* Call with the lock held. */
static struct event *find_event(const char *name)
{
    for (int i = 0; name && i < MAX_HANDLES; i++)
        if (events[i].refs > 0 && strcmp(events[i].name, name) == 0)
            return &events[i];
    return NULL;
}

/* A new handle to the event, or to a new one when event is NULL; call with the lock held. */
static HANDLE event_handle(struct event *event, BOOL manualReset, BOOL initialState, const char *name)
{
    for (int i = 0; !event && i < MAX_HANDLES; i++)
        if (events[i].refs == 0) {
            event = &events[i];
            memset(event, 0, sizeof *event);
            event->manual = manualReset;
            event->signaled = initialState;
            if (name)
                strncpy(event->name, name, sizeof event->name - 1);
        }
    HANDLE h = 0;
    struct object *o = event ? new_object(EVENT, &h) : NULL;
    if (o) {
        o->event = event;
        event->refs++;
    }
    return h;
}

HANDLE CreateEvent(void *attributes, BOOL manualReset, BOOL initialState, const char *name)
{
    pthread_mutex_lock(&lock);
    HANDLE h = event_handle(find_event(name), manualReset, initialState, name);
    pthread_mutex_unlock(&lock);
    return h;
}

HANDLE OpenEvent(uint32_t access, BOOL inherit, const char *name)
{
    pthread_mutex_lock(&lock);
    struct event *event = find_event(name);
    HANDLE h = event ? event_handle(event, FALSE, FALSE, NULL) : 0;
    pthread_mutex_unlock(&lock);
    if (!event)
        errno = ENOENT;
    return h;
}

BOOL EventModify(HANDLE h, int32_t function)
{
    pthread_mutex_lock(&lock);
    struct object *o = get(h, EVENT);
    if (o) {
        if (function == EVENT_PULSE)
            o->event->pulses++;
        o->event->signaled = function == EVENT_SET;
        pthread_cond_broadcast(&event_changed);
    }
    pthread_mutex_unlock(&lock);
    return o != NULL;
}

/* ---- Processes ---- */
struct process_info { HANDLE hProcess, hThread; int32_t dwProcessId, dwThreadId; };

static HANDLE process_handle(pid_t pid)
{
    HANDLE h;
    pthread_mutex_lock(&lock);
    struct object *o = new_object(PROCESS, &h);
    if (o)
        o->pid = pid;
    pthread_mutex_unlock(&lock);
    return h;
}

/* Starts imageName, found on PATH, with the words of cmdLine as its arguments. */
BOOL CreateProcess(const char *imageName, const char *cmdLine, void *processAttributes,
                   void *threadAttributes, BOOL inheritHandles, int32_t creationFlags, void *environment,
                   void *currentDir, void *startupInfo, struct process_info *pi)
{
    char *words = strdup(cmdLine ? cmdLine : "");
    char *argv[64];
    int argc = 0;
    argv[argc++] = (char *)imageName;
    for (char *w = strtok(words, " \t"); w && argc < 63; w = strtok(NULL, " \t"))
        argv[argc++] = w;
    argv[argc] = NULL;
    pid_t pid;
    int rc = posix_spawnp(&pid, imageName, NULL, NULL, argv, environ);
    free(words);
    if (rc != 0) {
        errno = rc;
        return FALSE;
    }
    pi->hProcess = process_handle(pid);
    pi->hThread = 0;
    pi->dwProcessId = pid;
    pi->dwThreadId = pid;
    return TRUE;
}

/* Reaps a child that has ended; another process counts as ended once it is gone. Call with the
   lock held. */
static int process_ended(struct object *o)
{
    if (!o->ended) {
        pid_t r = waitpid(o->pid, &o->status, WNOHANG);
        o->ended = r == o->pid || (r < 0 && kill(o->pid, 0) < 0 && errno == ESRCH);
    }
    return o->ended;
}

BOOL GetExitCodeProcess(HANDLE h, int32_t *exitCode)
{
    pthread_mutex_lock(&lock);
    struct object *o = get(h, PROCESS);
    if (o)
        *exitCode = !process_ended(o) ? STILL_ACTIVE
                  : WIFEXITED(o->status) ? WEXITSTATUS(o->status) : 128 + WTERMSIG(o->status);
    pthread_mutex_unlock(&lock);
    return o != NULL;
}

HANDLE OpenProcess(uint32_t access, BOOL inherit, uint32_t pid)
{
    if (kill(pid, 0) < 0 && errno == ESRCH)
        return 0;
    return process_handle(pid);
}

BOOL TerminateProcess(HANDLE h, int32_t exitCode)
{
    if (h == CURRENT_PROCESS)
        _exit(exitCode);
    pthread_mutex_lock(&lock);
    struct object *o = get(h, PROCESS);
    pid_t pid = o ? o->pid : 0;
    pthread_mutex_unlock(&lock);
    return o && kill(pid, SIGKILL) == 0;
}

/* ---- Change notifications ---- */
#define FILE_NOTIFY_CHANGE_FILE_NAME 0x1
#define FILE_NOTIFY_CHANGE_DIR_NAME 0x2
#define FILE_NOTIFY_CHANGE_SIZE 0x8
#define FILE_NOTIFY_CHANGE_LAST_WRITE 0x10

/* Watches the folder itself, not its subfolders; -1 when it cannot. */
HANDLE FindFirstChangeNotification(const char *path, BOOL watchSubtree, uint32_t filter)
{
    uint32_t mask = IN_ONLYDIR;
    if (filter & (FILE_NOTIFY_CHANGE_FILE_NAME | FILE_NOTIFY_CHANGE_DIR_NAME))
        mask |= IN_CREATE | IN_DELETE | IN_MOVED_FROM | IN_MOVED_TO;
    if (filter & (FILE_NOTIFY_CHANGE_SIZE | FILE_NOTIFY_CHANGE_LAST_WRITE))
        mask |= IN_MODIFY;
    int fd = inotify_init1(IN_NONBLOCK | IN_CLOEXEC);
    if (fd >= 0 && inotify_add_watch(fd, path, mask) < 0) {
        int error = errno;
        close(fd);
        errno = error;
        return -1;
    }
    return fd < 0 ? -1 : add_fd(NOTIFICATION, fd);
}

/* Clears the changes pending. */
BOOL FindNextChangeNotification(HANDLE h)
{
    char buffer[4096];
    int fd = fd_of(h, NOTIFICATION);
    while (read(fd, buffer, sizeof buffer) > 0)
        ;
    return fd >= 0;
}

BOOL FindCloseChangeNotification(HANDLE h)
{
    return fd_of(h, NOTIFICATION) >= 0 && CloseHandle(h);
}

/* ---- Waiting ---- */
static struct timespec deadline_after(int32_t milliseconds)
{
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    long long nanoseconds = t.tv_nsec + milliseconds % 1000 * 1000000LL;
    t.tv_sec += milliseconds / 1000 + nanoseconds / 1000000000;
    t.tv_nsec = nanoseconds % 1000000000;
    return t;
}

/* An event is ready while set or once pulsed (an auto-reset one resets), a change notification
   while a change is pending, a process once it has ended. */
int32_t WaitForSingleObject(HANDLE h, int32_t milliseconds)
{
    uint32_t start = GetTickCount();
    pthread_mutex_lock(&lock);
    struct object *o = get(h, FREE);
    int result = o ? WAIT_TIMEOUT : WAIT_FAILED;
    if (o && o->kind == EVENT) {
        struct event *event = o->event;
        unsigned pulses = event->pulses;
        struct timespec deadline = deadline_after(milliseconds);
        int rc = 0;
        while (!event->signaled && event->pulses == pulses && rc != ETIMEDOUT)
            rc = milliseconds == INFINITE ? pthread_cond_wait(&event_changed, &lock)
                                          : pthread_cond_timedwait(&event_changed, &lock, &deadline);
        if (event->signaled || event->pulses != pulses) {
            result = WAIT_OBJECT_0;
            if (!event->manual)
                event->signaled = 0;
        }
    } else if (o && o->kind == NOTIFICATION) {
        struct pollfd p = { .fd = o->fd, .events = POLLIN };
        pthread_mutex_unlock(&lock);
        int n = poll(&p, 1, milliseconds);
        pthread_mutex_lock(&lock);
        result = n > 0 ? WAIT_OBJECT_0 : n == 0 ? WAIT_TIMEOUT : WAIT_FAILED;
    } else if (o && o->kind == PROCESS) {
        while (!process_ended(o) && (milliseconds == INFINITE || GetTickCount() - start < (uint32_t)milliseconds)) {
            pthread_mutex_unlock(&lock);
            usleep(10000);
            pthread_mutex_lock(&lock);
        }
        if (o->ended)
            result = WAIT_OBJECT_0;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

/* ---- user32.dll, ws2_32.dll and the HAL ---- */
BOOL MessageBeep(uint32_t type)
{
    return write(STDERR_FILENO, "\a", 1) == 1;
}

intptr_t SendMessage(HANDLE window, int32_t message, intptr_t wParam, intptr_t lParam)
{
    return 0;
}

int32_t WSAGetLastError(void)
{
    return errno;
}

#define IOCTL_HAL_SET_PIOB 0x01010164
#define IOCTL_HAL_CLEAR_PIOB 0x0101016C
#define IOCTL_HAL_PIOB_CFGOUTPUT 0x0101017C
static uint32_t piob_outputs, piob_state; /* the stand-in PIOB register */

BOOL KernelIoControl(int32_t code, uint32_t *in, int32_t inSize, void **out, int32_t outSize, int32_t *returned)
{
    if (code == IOCTL_HAL_PIOB_CFGOUTPUT)
        piob_outputs |= *in;
    else if (code == IOCTL_HAL_SET_PIOB)
        piob_state |= *in;
    else if (code == IOCTL_HAL_CLEAR_PIOB)
        piob_state &= ~*in;
    else {
        errno = EINVAL;
        return FALSE;
    }
    *returned = 0;
    return TRUE;
}
