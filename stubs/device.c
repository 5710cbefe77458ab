/* Stand-in for the device on the serial line: a Classic charge controller or its MNGP remote.
   Usage: classic-device COMn [-p pnp-id] [-o image-file] [-r frames-to-refuse] [-s frames-to-ignore]
   Typed commands on standard input: on (power on and plug in through a pseudo-terminal published
   in the ports folder), off (unplug), quit. While on, it takes the unlock string (uPlDcLSaLLfl,
   or uPlDRemfLAsH twice), then frames of two big-endian length bytes plus that many bytes. Each
   whole frame is answered with 0x11 and appended to the image file, or with 0x88 while frames
   are still to be refused; after those, frames still to be ignored get no answer and are dropped. */
#define _GNU_SOURCE
#include <fcntl.h>
#include <limits.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <termios.h>
#include <unistd.h>

#define CLASSIC_UNLOCK "uPlDcLSaLLfl"
#define MNGP_UNLOCK "uPlDRemfLAsH"

static char folder[PATH_MAX], port_folder[PATH_MAX], hidden_folder[PATH_MAX];
static const char *pnp_id = "USB\\VID_0403&PID_6001\\DEADC0DE";
static const char *image_file = "image.bin";
static int refuse = 0, ignore = 0;
static int master = -1, slave = -1;

static int mngp_unlocks;
static int unlocked;
static char text[sizeof CLASSIC_UNLOCK];
static unsigned char frame[2 + 65535];
static size_t received;

static void write_file(const char *name, const char *content)
{
    char path[PATH_MAX];
    FILE *file;

    snprintf(path, sizeof path, "%s/%s", hidden_folder, name);
    file = fopen(path, "w");
    fputs(content, file);
    fclose(file);
}

static void power_on(void)
{
    char path[PATH_MAX];
    struct termios settings;

    master = posix_openpt(O_RDWR | O_NOCTTY);
    grantpt(master);
    unlockpt(master);
    /* Held open so that the line stays up between the program's opens of the port. */
    slave = open(ptsname(master), O_RDWR | O_NOCTTY);
    tcgetattr(master, &settings);
    cfmakeraw(&settings);
    tcsetattr(master, TCSANOW, &settings);

    mkdir(folder, 0755);
    mkdir(hidden_folder, 0755);
    write_file("pnp_id", pnp_id);
    snprintf(path, sizeof path, "%s/tty", hidden_folder);
    symlink(ptsname(master), path);
    rename(hidden_folder, port_folder);
    mngp_unlocks = unlocked = 0;
    received = 0;
    text[0] = 0;
    printf("on: %s\n", ptsname(master));
}

static void power_off(void)
{
    char path[PATH_MAX];

    rename(port_folder, hidden_folder);
    snprintf(path, sizeof path, "%s/tty", hidden_folder);
    unlink(path);
    snprintf(path, sizeof path, "%s/pnp_id", hidden_folder);
    unlink(path);
    rmdir(hidden_folder);
    close(slave);
    close(master);
    master = slave = -1;
    printf("off\n");
}

static void unlock_byte(unsigned char byte)
{
    size_t length = strlen(text);

    if (length == sizeof text - 1) {
        memmove(text, text + 1, length);
        length--;
    }
    text[length] = byte;
    text[length + 1] = 0;
    if (strcmp(text, CLASSIC_UNLOCK) == 0 || strcmp(text, MNGP_UNLOCK) == 0) {
        printf("unlock: %s\n", text);
        unlocked = strcmp(text, CLASSIC_UNLOCK) == 0 || ++mngp_unlocks == 2;
        text[0] = 0;
    }
}

static void frame_byte(unsigned char byte)
{
    unsigned char answer = 0x11;
    FILE *image;

    frame[received++] = byte;
    if (received < 2 || received < 2 + (size_t)(frame[0] << 8 | frame[1]))
        return;
    if (refuse > 0) {
        refuse--;
        answer = 0x88;
    } else if (ignore > 0) {
        ignore--;
        printf("frame: %zu bytes, no answer\n", received);
        received = 0;
        return;
    } else {
        image = fopen(image_file, "ab");
        fwrite(frame, 1, received, image);
        fclose(image);
    }
    printf("frame: %zu bytes, answer 0x%02x\n", received, answer);
    received = 0;
    write(master, &answer, 1);
}

int main(int argc, char **argv)
{
    const char *ports = getenv("SERIAL_PORTS_DIR");
    const char *temp = getenv("TMPDIR");
    char line[64];
    int option;

    while ((option = getopt(argc, argv, "p:o:r:s:")) != -1) {
        if (option == 'p')
            pnp_id = optarg;
        else if (option == 'o')
            image_file = optarg;
        else if (option == 'r')
            refuse = atoi(optarg);
        else if (option == 's')
            ignore = atoi(optarg);
        else
            return 2;
    }
    if (optind != argc - 1) {
        fprintf(stderr, "usage: %s COMn [-p pnp-id] [-o image-file] [-r frames-to-refuse] [-s frames-to-ignore]\n", argv[0]);
        return 2;
    }
    if (ports)
        snprintf(folder, sizeof folder, "%s", ports);
    else
        snprintf(folder, sizeof folder, "%s/serial-ports", temp ? temp : "/tmp");
    snprintf(port_folder, sizeof port_folder, "%s/%s", folder, argv[optind]);
    snprintf(hidden_folder, sizeof hidden_folder, "%s/.%s", folder, argv[optind]);
    setvbuf(stdout, NULL, _IOLBF, 0);

    while (1) {
        struct pollfd fds[2] = { { STDIN_FILENO, POLLIN, 0 }, { master, POLLIN, 0 } };
        unsigned char byte;

        poll(fds, master < 0 ? 1 : 2, -1);
        if (fds[0].revents) {
            if (!fgets(line, sizeof line, stdin) || strncmp(line, "quit", 4) == 0)
                break;
            if (strncmp(line, "on", 2) == 0 && master < 0)
                power_on();
            else if (strncmp(line, "off", 3) == 0 && master >= 0)
                power_off();
        } else if (master >= 0 && fds[1].revents && read(master, &byte, 1) == 1) {
            if (unlocked)
                frame_byte(byte);
            else
                unlock_byte(byte);
        }
    }
    if (master >= 0)
        power_off();
    return 0;
}
