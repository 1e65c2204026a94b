/*
 * Stand-in for the panel OS (Windows CE coredll.dll and toolhelp.dll) under Mono on Linux.
 * Each entry point that 004 HMIStartup and 005 UpdaterApp call does the plain POSIX equivalent:
 * named mutex (a lock file), process start / open / wait / exit code (fork, exec, waitpid),
 * a process snapshot (read from /proc), key state 0, and no shell windows.
 * Mapped for Mono by the <dllmap> entries in each exe's .config. Built by coredll.targets.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

typedef int BOOL;
typedef uint32_t DWORD;
typedef intptr_t HANDLE;

#define ERROR_FILE_NOT_FOUND   2
#define ERROR_INVALID_HANDLE   6
#define ERROR_NO_MORE_FILES   18
#define ERROR_INVALID_PARAMETER 87
#define ERROR_ALREADY_EXISTS 183
#define WAIT_OBJECT_0   0x000
#define WAIT_TIMEOUT    0x102
#define WAIT_FAILED     0xFFFFFFFF
#define STILL_ACTIVE    259
#define INFINITE        0xFFFFFFFF
#define INVALID_HANDLE_VALUE ((HANDLE)-1)
#define MAX_PATH 260

/* ---- last error: thread-local, and copied to errno so that Mono's SetLastError=true sees it ---- */

static __thread DWORD last_error;

static void set_error(DWORD e)
{
    last_error = e;
    errno = (int)e;
}

EXPORT DWORD GetLastError(void)
{
    return last_error;
}

/* ---- handle table ---- */

enum kind { K_FREE, K_MUTEX, K_PROCESS, K_SNAPSHOT };

struct snap_entry { int pid, ppid, threads; char name[MAX_PATH]; };

struct handle {
    enum kind kind;
    int fd;                       /* mutex: the locked file */
    int pid;                      /* process */
    struct snap_entry *entries;   /* snapshot */
    int count, next;
};

#define HANDLE_BASE 0x100
#define MAX_HANDLES 256
static struct handle handles[MAX_HANDLES];
static pthread_mutex_t table_lock = PTHREAD_MUTEX_INITIALIZER;

static HANDLE new_handle(enum kind k)
{
    HANDLE h = 0;
    pthread_mutex_lock(&table_lock);
    for (int i = 0; i < MAX_HANDLES; i++) {
        if (handles[i].kind == K_FREE) {
            memset(&handles[i], 0, sizeof handles[i]);
            handles[i].kind = k;
            handles[i].fd = -1;
            h = HANDLE_BASE + i;
            break;
        }
    }
    pthread_mutex_unlock(&table_lock);
    return h;
}

static struct handle *get_handle(HANDLE h, enum kind k)
{
    if (h < HANDLE_BASE || h >= HANDLE_BASE + MAX_HANDLES) return NULL;
    struct handle *p = &handles[h - HANDLE_BASE];
    return p->kind == k ? p : NULL;
}

EXPORT BOOL CloseHandle(HANDLE h)
{
    if (h < HANDLE_BASE || h >= HANDLE_BASE + MAX_HANDLES || handles[h - HANDLE_BASE].kind == K_FREE) {
        set_error(ERROR_INVALID_HANDLE);
        return 0;
    }
    struct handle *p = &handles[h - HANDLE_BASE];
    if (p->fd >= 0) close(p->fd);       /* drops the mutex lock */
    free(p->entries);
    pthread_mutex_lock(&table_lock);
    p->kind = K_FREE;
    pthread_mutex_unlock(&table_lock);
    return 1;
}

/* ---- named mutex: every holder keeps a shared lock on $TMPDIR/coredll-mutex-<name>;
        the name already exists when another process holds that lock ---- */

EXPORT int CreateMutex(void *attributes, BOOL initialOwner, const char *name)
{
    (void)attributes; (void)initialOwner;
    const char *dir = getenv("TMPDIR");
    char safe[256], path[4096];
    snprintf(safe, sizeof safe, "%s", name ? name : "");
    for (char *c = safe; *c; c++)
        if (*c == '/') *c = '_';
    snprintf(path, sizeof path, "%s/coredll-mutex-%s", dir && *dir ? dir : "/tmp", safe);

    int fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
    if (fd < 0) { set_error(ERROR_FILE_NOT_FOUND); return 0; }
    int exists = 0;
    if (flock(fd, LOCK_EX | LOCK_NB) != 0) exists = 1;
    flock(fd, LOCK_SH);

    HANDLE h = new_handle(K_MUTEX);
    if (!h) { close(fd); set_error(ERROR_INVALID_HANDLE); return 0; }
    get_handle(h, K_MUTEX)->fd = fd;
    set_error(exists ? ERROR_ALREADY_EXISTS : 0);
    return (int)h;
}

/* ---- processes ---- */

typedef struct { HANDLE hProcess, hThread; int dwProcessId, dwThreadId; } PROCESS_INFORMATION;

/* exit statuses reaped by this library, so that every handle to the same child can read them */
#define MAX_REAPED 64
static struct { int pid, status; } reaped[MAX_REAPED];
static int reaped_next;

static int find_reaped(int pid, int *status)
{
    for (int i = 0; i < MAX_REAPED; i++)
        if (reaped[i].pid == pid) { *status = reaped[i].status; return 1; }
    return 0;
}

/* 1 = exited (status known when *known), 0 = running */
static int check_exited(int pid, int *status, int *known, int block)
{
    pthread_mutex_lock(&table_lock);
    *known = find_reaped(pid, status);
    pthread_mutex_unlock(&table_lock);
    if (*known) return 1;

    int st, r;
    do { r = waitpid(pid, &st, block ? 0 : WNOHANG); } while (r < 0 && errno == EINTR);
    if (r == pid) {
        pthread_mutex_lock(&table_lock);
        reaped[reaped_next].pid = pid;
        reaped[reaped_next].status = st;
        reaped_next = (reaped_next + 1) % MAX_REAPED;
        pthread_mutex_unlock(&table_lock);
        *status = st; *known = 1;
        return 1;
    }
    if (r == 0) return 0;

    /* not our child: alive while it exists and is no zombie */
    if (kill(pid, 0) != 0 && errno == ESRCH) return 1;
    char path[64], buf[512];
    snprintf(path, sizeof path, "/proc/%d/stat", pid);
    int fd = open(path, O_RDONLY | O_CLOEXEC);
    if (fd < 0) return 1;
    ssize_t n = read(fd, buf, sizeof buf - 1);
    close(fd);
    if (n <= 0) return 1;
    buf[n] = 0;
    char *p = strrchr(buf, ')');
    return p && p[1] == ' ' && (p[2] == 'Z' || p[2] == 'X');
}

static int is_pe_image(const char *path)
{
    char mz[2];
    int fd = open(path, O_RDONLY | O_CLOEXEC);
    if (fd < 0) return 0;
    int ok = read(fd, mz, 2) == 2 && mz[0] == 'M' && mz[1] == 'Z';
    close(fd);
    return ok;
}

/* Managed images (MZ) run under mono, as the panel runs them under the CLR; anything else is
   executed directly. The command line is split on blanks. */
EXPORT BOOL CreateProcess(const char *app, const char *cmdLine, void *pa, void *ta, BOOL inherit,
                          DWORD flags, void *env, const char *curDir, void *si, PROCESS_INFORMATION *pi)
{
    (void)pa; (void)ta; (void)inherit; (void)flags; (void)env; (void)si;
    if (!app || !*app) { set_error(ERROR_INVALID_PARAMETER); return 0; }

    char *line = strdup(cmdLine ? cmdLine : "");
    char *argv[66];
    int argc = 0;
    if (is_pe_image(app)) argv[argc++] = "mono";
    argv[argc++] = (char *)app;
    for (char *tok = strtok(line, " \t"); tok && argc < 65; tok = strtok(NULL, " \t"))
        argv[argc++] = tok;
    argv[argc] = NULL;

    int pipefd[2];
    if (pipe2(pipefd, O_CLOEXEC) != 0) { free(line); set_error(ERROR_INVALID_HANDLE); return 0; }

    pid_t pid = fork();
    if (pid == 0) {
        sigset_t all;
        sigemptyset(&all);
        sigprocmask(SIG_SETMASK, &all, NULL);
        if (curDir && *curDir && chdir(curDir) != 0) { int e = errno; write(pipefd[1], &e, sizeof e); _exit(127); }
        if (strcmp(argv[0], "mono") == 0) execvp(argv[0], argv); else execv(argv[0], argv);
        int e = errno;
        write(pipefd[1], &e, sizeof e);
        _exit(127);
    }
    free(line);
    close(pipefd[1]);
    if (pid < 0) { close(pipefd[0]); set_error(ERROR_INVALID_HANDLE); return 0; }

    int childErr = 0;
    ssize_t n;
    do { n = read(pipefd[0], &childErr, sizeof childErr); } while (n < 0 && errno == EINTR);
    close(pipefd[0]);
    if (n > 0) {                                  /* exec failed */
        int st;
        while (waitpid(pid, &st, 0) < 0 && errno == EINTR) {}
        set_error(ERROR_FILE_NOT_FOUND);
        return 0;
    }

    HANDLE h = new_handle(K_PROCESS);
    if (!h) { set_error(ERROR_INVALID_HANDLE); return 0; }
    get_handle(h, K_PROCESS)->pid = pid;
    if (pi) { pi->hProcess = h; pi->hThread = 0; pi->dwProcessId = pid; pi->dwThreadId = pid; }
    set_error(0);
    return 1;
}

EXPORT HANDLE OpenProcess(int access, BOOL inherit, int pid)
{
    (void)access; (void)inherit;
    if (pid <= 0 || (kill(pid, 0) != 0 && errno == ESRCH)) { set_error(ERROR_INVALID_PARAMETER); return 0; }
    HANDLE h = new_handle(K_PROCESS);
    if (!h) { set_error(ERROR_INVALID_HANDLE); return 0; }
    get_handle(h, K_PROCESS)->pid = pid;
    set_error(0);
    return h;
}

EXPORT DWORD WaitForSingleObject(HANDLE h, DWORD ms)
{
    struct handle *p = get_handle(h, K_PROCESS);
    if (!p) { set_error(ERROR_INVALID_HANDLE); return WAIT_FAILED; }
    int status, known;
    struct timespec start, now, tick = { 0, 10 * 1000 * 1000 };
    clock_gettime(CLOCK_MONOTONIC, &start);
    for (;;) {
        if (check_exited(p->pid, &status, &known, 0)) return WAIT_OBJECT_0;
        clock_gettime(CLOCK_MONOTONIC, &now);
        long elapsed = (now.tv_sec - start.tv_sec) * 1000 + (now.tv_nsec - start.tv_nsec) / 1000000;
        if (ms != INFINITE && elapsed >= (long)ms) return WAIT_TIMEOUT;
        nanosleep(&tick, NULL);
    }
}

EXPORT BOOL GetExitCodeProcess(HANDLE h, DWORD *code)
{
    struct handle *p = get_handle(h, K_PROCESS);
    if (!p) { set_error(ERROR_INVALID_HANDLE); return 0; }
    int status, known;
    if (!check_exited(p->pid, &status, &known, 0)) { *code = STILL_ACTIVE; set_error(0); return 1; }
    if (!known) { set_error(ERROR_INVALID_HANDLE); return 0; }    /* not our child: code unknown */
    *code = WIFEXITED(status) ? (DWORD)WEXITSTATUS(status) : (DWORD)(128 + WTERMSIG(status));
    set_error(0);
    return 1;
}

/* ---- toolhelp: process snapshot from /proc ---- */

/* CE PROCESSENTRY32: nine DWORDs, szExeFile[MAX_PATH] in UTF-16, th32MemoryBase, th32AccessKey */
#define PE_SIZE (9 * 4 + MAX_PATH * 2 + 8)

static int is_launcher(const char *base)
{
    return strncmp(base, "mono", 4) == 0 || strcmp(base, "cli") == 0 ||
           strcmp(base, "sh") == 0 || strcmp(base, "bash") == 0 || strcmp(base, "dash") == 0;
}

/* The image name: the first command-line word that is neither a launcher (mono, a shell) nor
   an option, without its folder. */
static void image_name(int pid, char *out)
{
    char path[64], buf[4096];
    out[0] = 0;
    snprintf(path, sizeof path, "/proc/%d/cmdline", pid);
    int fd = open(path, O_RDONLY | O_CLOEXEC);
    ssize_t n = fd >= 0 ? read(fd, buf, sizeof buf - 1) : -1;
    if (fd >= 0) close(fd);
    if (n > 0) {
        buf[n] = 0;
        for (char *w = buf; w < buf + n; w += strlen(w) + 1) {
            char *base = strrchr(w, '/');
            base = base ? base + 1 : w;
            if (w[0] == '-' || (w == buf && is_launcher(base))) continue;
            snprintf(out, MAX_PATH, "%s", base);
            return;
        }
    }
    snprintf(path, sizeof path, "/proc/%d/comm", pid);
    fd = open(path, O_RDONLY | O_CLOEXEC);
    n = fd >= 0 ? read(fd, buf, MAX_PATH - 1) : -1;
    if (fd >= 0) close(fd);
    if (n > 0) {
        buf[n] = 0;
        buf[strcspn(buf, "\n")] = 0;
        snprintf(out, MAX_PATH, "%s", buf);
    }
}

static void read_stat(int pid, int *ppid, int *threads)
{
    char path[64], buf[1024];
    *ppid = 0; *threads = 1;
    snprintf(path, sizeof path, "/proc/%d/stat", pid);
    int fd = open(path, O_RDONLY | O_CLOEXEC);
    ssize_t n = fd >= 0 ? read(fd, buf, sizeof buf - 1) : -1;
    if (fd >= 0) close(fd);
    if (n <= 0) return;
    buf[n] = 0;
    char *p = strrchr(buf, ')');
    if (!p) return;
    /* after ")": state ppid pgrp session tty tpgid flags minflt cminflt majflt cmajflt utime stime
       cutime cstime priority nice num_threads */
    char state;
    long v[17];
    if (sscanf(p + 2, "%c %ld %ld %ld %ld %ld %ld %ld %ld %ld %ld %ld %ld %ld %ld %ld %ld %ld", &state,
               &v[0], &v[1], &v[2], &v[3], &v[4], &v[5], &v[6], &v[7], &v[8], &v[9], &v[10], &v[11],
               &v[12], &v[13], &v[14], &v[15], &v[16]) == 18) {
        *ppid = (int)v[0];
        *threads = (int)v[16];
    }
}

EXPORT HANDLE CreateToolhelp32Snapshot(DWORD flags, DWORD pid)
{
    (void)flags; (void)pid;
    DIR *d = opendir("/proc");
    if (!d) { set_error(ERROR_FILE_NOT_FOUND); return INVALID_HANDLE_VALUE; }
    int cap = 256, count = 0;
    struct snap_entry *list = malloc(cap * sizeof *list);
    struct dirent *e;
    while ((e = readdir(d)) != NULL) {
        char *end;
        long id = strtol(e->d_name, &end, 10);
        if (*end || id <= 0) continue;
        if (count == cap) list = realloc(list, (cap *= 2) * sizeof *list);
        list[count].pid = (int)id;
        read_stat((int)id, &list[count].ppid, &list[count].threads);
        image_name((int)id, list[count].name);
        count++;
    }
    closedir(d);
    HANDLE h = new_handle(K_SNAPSHOT);
    if (!h) { free(list); set_error(ERROR_INVALID_HANDLE); return INVALID_HANDLE_VALUE; }
    struct handle *p = get_handle(h, K_SNAPSHOT);
    p->entries = list;
    p->count = count;
    set_error(0);
    return h;
}

EXPORT BOOL CloseToolhelp32Snapshot(HANDLE h)
{
    return CloseHandle(h);
}

static void put_dword(uint8_t *pe, int offset, DWORD v)
{
    memcpy(pe + offset, &v, 4);
}

static BOOL fill_entry(HANDLE h, uint8_t *pe, int first)
{
    struct handle *p = get_handle(h, K_SNAPSHOT);
    if (!p || !pe) { set_error(ERROR_INVALID_HANDLE); return 0; }
    DWORD size;
    memcpy(&size, pe, 4);
    if (size < PE_SIZE) { set_error(ERROR_INVALID_PARAMETER); return 0; }
    if (first) p->next = 0;
    if (p->next >= p->count) { set_error(ERROR_NO_MORE_FILES); return 0; }
    struct snap_entry *s = &p->entries[p->next++];
    memset(pe + 4, 0, PE_SIZE - 4);
    put_dword(pe, 4, 1);                /* cntUsage */
    put_dword(pe, 8, (DWORD)s->pid);    /* th32ProcessID */
    put_dword(pe, 20, (DWORD)s->threads);
    put_dword(pe, 24, (DWORD)s->ppid);
    put_dword(pe, 28, 8);               /* pcPriClassBase: normal */
    for (int i = 0; s->name[i] && i < MAX_PATH - 1; i++) {
        pe[36 + 2 * i] = (uint8_t)s->name[i];   /* image names here are ASCII */
        pe[37 + 2 * i] = 0;
    }
    set_error(0);
    return 1;
}

EXPORT BOOL Process32First(HANDLE h, uint8_t *pe) { return fill_entry(h, pe, 1); }
EXPORT BOOL Process32Next(HANDLE h, uint8_t *pe) { return fill_entry(h, pe, 0); }

/* ---- input and shell ---- */

/* No keyboard is attached to the stand-in panel: every key is up. */
EXPORT short GetAsyncKeyState(int vk)
{
    (void)vk;
    return 0;
}

/* The stand-in panel has no shell, so no taskbar window is ever found. */
EXPORT HANDLE FindWindow(const char *className, const char *windowName)
{
    (void)className; (void)windowName;
    set_error(ERROR_FILE_NOT_FOUND);
    return 0;
}
