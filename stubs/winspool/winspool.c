/*
 * Stand-in for the Windows spooler API (winspool.drv) on Linux: the calls the ZPL driver makes,
 * handing each document's bytes to CUPS as a raw job (lp -o raw -d <printer>).
 * Build: gcc -shared -fPIC -o libwinspool.drv.so winspool.c
 * Failing calls return 0 and set errno to a Windows error code, read as the last Win32 error.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <signal.h>
#include <spawn.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PRINTER_NAME 1801
#define ERROR_PRINT_CANCELLED 63

extern char **environ;

typedef struct { char *name; pid_t lp; int input; } printer_t;
typedef struct { char *doc_name; char *output_file; char *data_type; } doc_info_t;

/* Runs argv with stdin from input (when not -1) and stdout discarded; returns the pid or -1. */
static pid_t run(char *const argv[], int input)
{
    posix_spawn_file_actions_t actions;
    pid_t pid;
    posix_spawn_file_actions_init(&actions);
    if (input >= 0)
        posix_spawn_file_actions_adddup2(&actions, input, 0);
    posix_spawn_file_actions_addopen(&actions, 1, "/dev/null", 1, 0);
    if (posix_spawnp(&pid, argv[0], &actions, NULL, argv, environ) != 0)
        pid = -1;
    posix_spawn_file_actions_destroy(&actions);
    return pid;
}

static int wait_ok(pid_t pid)
{
    int status;
    return pid > 0 && waitpid(pid, &status, 0) == pid && WIFEXITED(status) && WEXITSTATUS(status) == 0;
}

int OpenPrinterA(const char *name, printer_t **handle, void *defaults)
{
    char *const argv[] = { "lpstat", "-p", (char *)name, NULL };
    (void)defaults;
    if (name == NULL || handle == NULL || !wait_ok(run(argv, -1))) {
        errno = ERROR_INVALID_PRINTER_NAME;
        return 0;
    }
    *handle = calloc(1, sizeof(printer_t));
    (*handle)->name = strdup(name);
    (*handle)->input = -1;
    return 1;
}

int StartDocPrinterA(printer_t *printer, int level, doc_info_t *info)
{
    int fds[2];
    char *title = info && info->doc_name ? info->doc_name : "document";
    char *const argv[] = { "lp", "-o", "raw", "-t", title, "-d", printer ? printer->name : "", NULL };
    (void)level;
    if (printer == NULL || printer->input >= 0 || pipe2(fds, O_CLOEXEC) != 0) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    signal(SIGPIPE, SIG_IGN);
    printer->lp = run(argv, fds[0]);
    close(fds[0]);
    if (printer->lp < 0) {
        close(fds[1]);
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    printer->input = fds[1];
    return 1;
}

int StartPagePrinter(printer_t *printer)
{
    if (printer == NULL || printer->input < 0) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    return 1;
}

int WritePrinter(printer_t *printer, const char *bytes, int count, int *written)
{
    int done = 0;
    if (printer == NULL || printer->input < 0) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    while (done < count) {
        ssize_t n = write(printer->input, bytes + done, count - done);
        if (n <= 0) {
            errno = ERROR_PRINT_CANCELLED;
            return 0;
        }
        done += n;
    }
    if (written)
        *written = done;
    return 1;
}

int EndPagePrinter(printer_t *printer)
{
    return StartPagePrinter(printer);
}

int EndDocPrinter(printer_t *printer)
{
    int ok;
    if (printer == NULL || printer->input < 0) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    close(printer->input);
    printer->input = -1;
    ok = wait_ok(printer->lp);
    if (!ok)
        errno = ERROR_PRINT_CANCELLED;
    return ok;
}

int ClosePrinter(printer_t *printer)
{
    if (printer == NULL) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    if (printer->input >= 0)
        EndDocPrinter(printer);
    free(printer->name);
    free(printer);
    return 1;
}
