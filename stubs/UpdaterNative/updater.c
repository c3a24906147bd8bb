/*
 * Stand-in for the maker's native updater library that CombineFirmwareUpdate.CXVIUpdaterDLL
 * imports, which cannot be had. Written from the form's calls:
 *   load    unpacks the FirmwareUpdate program (FirmwareUpdate.c, built beside this library) into a
 *           new folder /tmp/7ZipSfx.XXXXXX, as a self-extracting updater would, and starts it;
 *   start   sends the updater file named in load to that program over 127.0.0.1:8124 and reports
 *           the share it has acknowledged as the percentage, then reports a pass;
 *   unload  stops the program and removes what load unpacked.
 * No device is programmed. The exported functions use the C calling convention; the bool results
 * are 4-byte integers.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <dlfcn.h>
#include <fcntl.h>
#include <libgen.h>
#include <netinet/in.h>
#include <pthread.h>
#include <signal.h>
#include <spawn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <unistd.h>

#define PORT 8124
#define CHUNK 4096

typedef void (*report_percent_fn)(int per);
typedef void (*report_pass_fn)(void);
typedef void (*report_per_mcu_fn)(int per, int index);

extern char **environ;

static char updater_path[4096];
static char unpack_dir[4096];
static char unpacked_program[4096 + 16];
static pid_t program_pid = 0;
static volatile int last_per = 0;
static volatile int last_result = 0;

static int copy_file(const char *from, const char *to)
{
    char buffer[CHUNK];
    ssize_t n;
    int in = open(from, O_RDONLY);
    int out = in < 0 ? -1 : open(to, O_WRONLY | O_CREAT | O_TRUNC, 0755);
    int ok = in >= 0 && out >= 0;

    while (ok && (n = read(in, buffer, sizeof(buffer))) > 0)
        ok = write(out, buffer, n) == n;
    if (in >= 0)
        close(in);
    if (out >= 0)
        close(out);
    return ok;
}

void melradex_unload_updater(void)
{
    if (program_pid > 0)
    {
        kill(program_pid, SIGKILL);
        waitpid(program_pid, NULL, 0);
        program_pid = 0;
    }
    if (unpacked_program[0])
    {
        unlink(unpacked_program);
        rmdir(unpack_dir);
        unpacked_program[0] = unpack_dir[0] = 0;
    }
}

void melradex_load_updater(const char *path)
{
    Dl_info self;
    char here[4096];
    char program[4096 + 16];
    char *argv[] = { "FirmwareUpdate", NULL };
    char *separator;

    melradex_unload_updater();
    snprintf(updater_path, sizeof(updater_path), "%s", path ? path : "");
    /* The form builds the path Windows-style (Config\<updater>.exe). */
    for (separator = strchr(updater_path, '\\'); separator; separator = strchr(separator, '\\'))
        *separator = '/';

    if (!dladdr((void *)melradex_load_updater, &self) || !self.dli_fname)
        return;
    snprintf(here, sizeof(here), "%s", self.dli_fname);
    snprintf(program, sizeof(program), "%s/FirmwareUpdate", dirname(here));

    snprintf(unpack_dir, sizeof(unpack_dir), "/tmp/7ZipSfx.XXXXXX");
    if (!mkdtemp(unpack_dir))
    {
        unpack_dir[0] = 0;
        return;
    }
    snprintf(unpacked_program, sizeof(unpacked_program), "%s/FirmwareUpdate", unpack_dir);
    if (!copy_file(program, unpacked_program)
        || posix_spawn(&program_pid, unpacked_program, NULL, NULL, argv, environ) != 0)
    {
        program_pid = 0;
        melradex_unload_updater();
    }
}

/* Reads answers until the program has acknowledged at least `sent` bytes. */
static int wait_for_ack(int sock, long long sent)
{
    char answer[256];
    long long acknowledged = -1;

    while (acknowledged < sent)
    {
        ssize_t n = read(sock, answer, sizeof(answer) - 1);
        char *line;

        if (n <= 0)
            return 0;
        answer[n] = 0;
        for (line = strstr(answer, "OK "); line; line = strstr(line + 3, "OK "))
            acknowledged = atoll(line + 3);
    }
    return 1;
}

static int run_update(report_percent_fn per_fn, report_pass_fn pass_fn, report_per_mcu_fn per_mcu_fn)
{
    char buffer[CHUNK];
    struct sockaddr_in addr;
    struct stat info;
    long long total, sent = 0;
    int sock, file, per, reported = -1, ok = 1;
    ssize_t n;

    last_per = 0;
    last_result = 0;
    file = open(updater_path, O_RDONLY);
    if (file < 0 || fstat(file, &info) != 0)
    {
        if (file >= 0)
            close(file);
        return 0;
    }
    total = info.st_size;

    sock = socket(AF_INET, SOCK_STREAM, 0);
    memset(&addr, 0, sizeof(addr));
    addr.sin_family = AF_INET;
    addr.sin_port = htons(PORT);
    addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (sock < 0 || connect(sock, (struct sockaddr *)&addr, sizeof(addr)) != 0)
        ok = 0;

    while (ok)
    {
        n = total > sent ? read(file, buffer, sizeof(buffer)) : 0;
        if (n > 0)
        {
            ok = send(sock, buffer, n, MSG_NOSIGNAL) == n && wait_for_ack(sock, sent + n);
            sent += n;
        }
        per = total > 0 ? (int)(sent * 100 / total) : 100;
        if (ok && per != reported)
        {
            reported = per;
            last_per = per;
            if (per_fn)
                per_fn(per);
            if (per_mcu_fn)
                per_mcu_fn(per, 1);
        }
        if (n <= 0)
            break;
    }
    if (sock >= 0)
        close(sock);
    close(file);

    last_result = ok && sent == total;
    if (last_result && pass_fn)
        pass_fn();
    return last_result;
}

int melradex_start_updater(report_percent_fn per_fn, report_pass_fn pass_fn)
{
    return run_update(per_fn, pass_fn, NULL);
}

int melradex_start_updater_plus(report_percent_fn per_fn, report_pass_fn pass_fn, report_per_mcu_fn per_mcu_fn)
{
    return run_update(per_fn, pass_fn, per_mcu_fn);
}

static void *run_without_callbacks(void *unused)
{
    (void)unused;
    run_update(NULL, NULL, NULL);
    return NULL;
}

void melradex_start_updater_no_callback(void)
{
    pthread_t thread;

    if (pthread_create(&thread, NULL, run_without_callbacks, NULL) == 0)
        pthread_detach(thread);
}

int melradex_get_per(void)
{
    return last_per;
}

int melradex_get_result(void)
{
    return last_result;
}
