/* LD_PRELOAD shim for serial-port stand-ins on pseudo-terminals: a pseudo-terminal has no modem
   lines, so Linux answers their ioctls (TIOCMGET/SET/BIS/BIC) with ENOTTY and Mono's
   SerialPort.Open fails. This answers them from one remembered set of lines and passes every
   other ioctl on. Built as libptyshim.so; start the program with LD_PRELOAD=<bin>/libptyshim.so. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

static int lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    int *arg = va_arg(ap, int *);
    va_end(ap);
    if (!real) real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, request, arg);
    if (r != -1 || errno != ENOTTY) return r;
    switch (request) {
    case TIOCMGET: *arg = lines; return 0;
    case TIOCMSET: lines = *arg; return 0;
    case TIOCMBIS: lines |= *arg; return 0;
    case TIOCMBIC: lines &= ~*arg; return 0;
    }
    return r;
}

/* Discarding output (SerialPort.DiscardOutBuffer) finds nothing on a real port that was closed
   before, since closing drained it; on a pseudo-terminal it would drop what the peer has not read
   yet, so it is left out. */
int tcflush(int fd, int queue)
{
    static int (*real)(int, int);
    if (!real) real = (int (*)(int, int))dlsym(RTLD_NEXT, "tcflush");
    return queue == TCOFLUSH ? 0 : real(fd, queue);
}
