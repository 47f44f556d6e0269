/* Stand-in for the modem lines of a real serial port: loaded with LD_PRELOAD, it lets the modem-signal ioctls
   (TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC) succeed on a pseudo-terminal, where Mono's SerialPort sets DTR/RTS.
   Build: gcc -shared -fPIC -O2 -o stubs/bin/ptyshim.so stubs/ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real) real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    if (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC) return real(fd, request, arg);
    struct stat st; /* pseudo-terminal slaves have majors 136-143 */
    int pty = fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
    int r = pty ? -1 : real(fd, request, arg);
    if (pty || (r < 0 && (errno == ENOTTY || errno == EINVAL))) {
        if (request == TIOCMGET) *(int *)arg = 0;
        return 0;
    }
    return r;
}
