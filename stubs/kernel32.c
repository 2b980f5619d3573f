/*
 * Stand-in for the operating system's parts that BCEngine calls, loaded with LD_PRELOAD:
 * - Win32 kernel32: CreateEvent, SetEvent, CloseHandle, GetCurrentProcess,
 *   SetProcessWorkingSetSize.
 *   CreateEvent keeps the event's name with its handle; SetEvent prints "SetEvent <name>" to
 *   standard error, where the client application would be signalled.
 * - The scanner's serial line: a pty has no modem lines, so the modem-line ioctls that
 *   Mono's SerialPort sends (DTR, RTS) answer success on it. Every other ioctl is the real one.
 * Build: gcc -shared -fPIC -o stubs/libkernel32.so stubs/kernel32.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <unistd.h>

#define MAX_EVENTS 64

static char *event_names[MAX_EVENTS];
static int event_count;

/* A handle is the event's index plus one; the same name gives the same event. */
void *CreateEvent(void *attributes, int manual_reset, int initial_state, const char *name)
{
    int i;
    if (name == NULL) name = "";
    for (i = 0; i < event_count; i++)
        if (strcmp(event_names[i], name) == 0) return (void *)(long)(i + 1);
    if (event_count == MAX_EVENTS) return NULL;
    event_names[event_count] = strdup(name);
    return (void *)(long)++event_count;
}

int SetEvent(void *handle)
{
    long i = (long)handle;
    if (i < 1 || i > event_count) return 0;
    fprintf(stderr, "SetEvent %s\n", event_names[i - 1]);
    return 1;
}

/* The event's name stays known for the next CreateEvent; the handle is checked only. */
int CloseHandle(void *handle)
{
    long i = (long)handle;
    return i >= 1 && i <= event_count;
}

/* Windows' pseudo-handle for the calling process. */
void *GetCurrentProcess(void)
{
    return (void *)-1L;
}

int SetProcessWorkingSetSize(void *process, void *minimum, void *maximum)
{
    return 1;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;
    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (real_ioctl == NULL) real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result < 0 && isatty(fd) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET) *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return result;
}
