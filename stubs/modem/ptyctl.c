/*
 * Part of the 3G modem stand-in (a device, not rebuilt): Mono's SerialPort.Open always sets DTR
 * and RTS with the modem-control-line ioctls, which a pseudo-terminal refuses with ENOTTY.
 * Preloaded into the test run (LD_PRELOAD), this library lets those four ioctls succeed when the
 * device refuses them, so the program's own port code can talk to the stand-in over a pty.
 * It also gives ReadExisting the meaning it has on Windows, which the program's AT loops rely on:
 * with nothing waiting it returns an empty string at once, where Mono would wait for data.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <poll.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, arg);
    if (result == -1 && (errno == ENOTTY || errno == EINVAL)
        && (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMSET || request == TIOCMGET))
    {
        if (request == TIOCMGET)
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
        return 0;
    }
    return result;
}

/* Mono's ReadExisting asks for the bytes waiting, then polls without a time limit before it reads
 * them. On a pseudo-terminal slave with nothing waiting, this poll answers at once, and the read
 * of zero bytes that follows gives the empty string. */
int poll(struct pollfd *fds, nfds_t nfds, int timeout)
{
    static int (*real_poll)(struct pollfd *, nfds_t, int);
    struct stat st;
    int waiting = 0;

    if (!real_poll)
        real_poll = (int (*)(struct pollfd *, nfds_t, int))dlsym(RTLD_NEXT, "poll");

    if (nfds == 1 && timeout < 0 && fds[0].events == POLLIN
        && fstat(fds[0].fd, &st) == 0 && S_ISCHR(st.st_mode)
        && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143
        && ioctl(fds[0].fd, FIONREAD, &waiting) == 0 && waiting == 0)
    {
        fds[0].revents = POLLIN;
        return 1;
    }
    return real_poll(fds, nfds, timeout);
}
