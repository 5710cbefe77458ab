/* Stand-in for the serial library Serial_W32_Lib.dll, mapped to this library by a <dllmap> entry
   in src/App.config. A port is the terminal device that <ports folder>/<port>/tty links to; the
   ports folder is $SERIAL_PORTS_DIR, else serial-ports in the temp folder. */
#include <fcntl.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

static int port = -1;

int __open(const char *name)
{
    char path[PATH_MAX];
    const char *folder = getenv("SERIAL_PORTS_DIR");
    const char *temp = getenv("TMPDIR");
    struct termios settings;

    if (folder)
        snprintf(path, sizeof path, "%s/%s/tty", folder, name);
    else
        snprintf(path, sizeof path, "%s/serial-ports/%s/tty", temp ? temp : "/tmp", name);
    port = open(path, O_RDWR | O_NOCTTY);
    if (port < 0) {
        usleep(200000); /* the caller retries at once until the port is there */
        return 0;
    }
    tcgetattr(port, &settings);
    cfmakeraw(&settings);
    settings.c_iflag &= ~(IXON | IXOFF | IXANY);
    settings.c_cc[VMIN] = 0;
    settings.c_cc[VTIME] = 10; /* a read waits a second at most */
    tcsetattr(port, TCSANOW, &settings);
    return 1;
}

/* Not called as __write inside this library: glibc has an entry of that name too. */
static int write_all(const unsigned char *buffer, size_t size)
{
    while (size > 0) {
        ssize_t written = write(port, buffer, size);
        if (written <= 0)
            return 0;
        buffer += written;
        size -= written;
    }
    return 1;
}

int __write(const unsigned char *buffer, unsigned int size)
{
    return write_all(buffer, size);
}

int __writeUpdateString(const char *text)
{
    return write_all((const unsigned char *)text, strlen(text));
}

/* The next byte, or 0 when none came in time. */
int __read(void)
{
    unsigned char byte;
    return read(port, &byte, 1) == 1 ? byte : 0;
}

int __close(void)
{
    int closed = close(port) == 0;
    port = -1;
    return closed;
}
