/* Stand-in for a USB serial adapter's modem lines (DTR, RTS, CTS, DSR, CD), for LD_PRELOAD.
 * Mono's SerialPort.Open() sets DTR and RTS with the modem-line ioctls, which a pseudo-terminal
 * refuses with ENOTTY; on a terminal that refuses them, TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC
 * are answered here from one remembered set of lines. Every other call goes to the real ioctl. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real)(int, unsigned long, ...);
	static int lines = TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
	va_list ap;
	va_start(ap, request);
	int *arg = va_arg(ap, int *);
	va_end(ap);
	if (!real)
		real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	int r = real(fd, request, arg);
	if (r == -1 && errno == ENOTTY && isatty(fd)) {
		switch (request) {
		case TIOCMGET: *arg = lines; return 0;
		case TIOCMSET: lines = *arg; return 0;
		case TIOCMBIS: lines |= *arg; return 0;
		case TIOCMBIC: lines &= ~*arg; return 0;
		}
	}
	return r;
}
