/* Stand-in for the TK16L controller's OS library (Windows CE coredll.dll), built as one shared
   library and reached under every name the code imports (coredll.dll, Coredll, Coredll.dll,
   kernel32.dll, user32.dll, ws2_32.dll). Each function does the plain work on this machine.
   Strings arrive as UTF-8; errors are left in errno, which .NET reads as the last error. */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <spawn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <time.h>

typedef int BOOL;
typedef intptr_t HANDLE;
#define TRUE 1
#define FALSE 0
#define STILL_ACTIVE 259

extern char **environ;

/* One table for every kind of handle; a handle is its index plus HANDLE_BASE, so it is never 0,
   -1 or a pseudo handle. */
enum kind { FREE, PROCESS };
struct object {
    enum kind kind;
    pid_t pid;
    int ended, status;
};
#define HANDLE_BASE 0x100
#define MAX_HANDLES 256
static struct object table[MAX_HANDLES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* Takes a free slot; call with the lock held. */
static HANDLE new_handle(enum kind kind)
{
    for (int i = 0; i < MAX_HANDLES; i++)
        if (table[i].kind == FREE) {
            memset(&table[i], 0, sizeof table[i]);
            table[i].kind = kind;
            return i + HANDLE_BASE;
        }
    errno = EMFILE;
    return 0;
}

/* The object of a handle of that kind, or NULL; call with the lock held. */
static struct object *get(HANDLE h, enum kind kind)
{
    if (h < HANDLE_BASE || h >= HANDLE_BASE + MAX_HANDLES || table[h - HANDLE_BASE].kind != kind) {
        errno = EBADF;
        return NULL;
    }
    return &table[h - HANDLE_BASE];
}

/* Milliseconds from a monotonic clock, wrapping at 32 bits. */
uint32_t GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)(ts.tv_sec * 1000ULL + ts.tv_nsec / 1000000);
}

struct process_info { HANDLE hProcess, hThread; int32_t dwProcessId, dwThreadId; };

/* Starts imageName, found on PATH, with the words of cmdLine as its arguments. */
BOOL CreateProcess(const char *imageName, const char *cmdLine, void *processAttributes,
                   void *threadAttributes, BOOL inheritHandles, int creationFlags, void *environment,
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
    pthread_mutex_lock(&lock);
    HANDLE h = new_handle(PROCESS);
    if (h)
        table[h - HANDLE_BASE].pid = pid;
    pthread_mutex_unlock(&lock);
    pi->hProcess = h;
    pi->hThread = 0;
    pi->dwProcessId = pid;
    pi->dwThreadId = pid;
    return TRUE;
}

/* Reaps the process if it has ended; call with the lock held. */
static int process_ended(struct object *o)
{
    if (!o->ended && waitpid(o->pid, &o->status, WNOHANG) == o->pid)
        o->ended = 1;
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
