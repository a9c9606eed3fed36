/*
 * Stand-in for the Windows print spooler (WinSpool.drv), a host these machines lack: the calls the suite makes,
 * as RapidRedactPrinter.cs and PrinterJob.cs declare them. Mono maps "WinSpool.drv" to this library
 * (RapidRedactShared.dll.config). The one printer is "Objective Redact". The queue and the default printer are
 * files under $HOME/.winspool, where PrinterDriver.exe puts its print jobs:
 *
 *     default-printer    the default printer's name
 *     jobs/<job ID>      one print job: its printer's name, a newline, its document's name
 *
 * Errors are set as Windows error codes in errno, which Mono reads for Marshal.GetLastWin32Error.
 */
#include <errno.h>
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define PRINTER_NAME "Objective Redact"
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_PRINTER_NAME 1801
#define JOB_CONTROL_DELETE 5

typedef struct { uint16_t year, month, day_of_week, day, hour, minute, second, milliseconds; } SYSTEMTIME;

typedef struct {
    uint32_t job_id;
    char *printer_name, *machine_name, *user_name, *document, *data_type, *status_name;
    uint32_t status, priority, position, total_pages, pages_printed;
    SYSTEMTIME submitted;
} JOB_INFO_1;

static int printer_handle;  /* the one printer's handle points here */

static int fail(int error)
{
    errno = error;
    return 0;
}

static void spool_path(char *path, size_t size, const char *name)
{
    const char *home = getenv("HOME");
    snprintf(path, size, "%s/.winspool/%s", home ? home : "/tmp", name);
}

static void job_path(char *path, size_t size, int job_id)
{
    char name[32];
    snprintf(name, sizeof name, "jobs/%d", job_id);
    spool_path(path, size, name);
}

/* Reads a whole small file into buf (NUL-terminated); returns its length, or -1 if it cannot be read. */
static long read_file(const char *path, char *buf, size_t size)
{
    FILE *file = fopen(path, "rb");
    if (!file)
        return -1;
    size_t length = fread(buf, 1, size - 1, file);
    fclose(file);
    buf[length] = '\0';
    return (long)length;
}

int OpenPrinter(const char *name, void **printer, void *defaults)
{
    if (!name || strcmp(name, PRINTER_NAME) != 0)
        return fail(ERROR_INVALID_PRINTER_NAME);
    *printer = &printer_handle;
    return 1;
}

int ClosePrinter(void *printer)
{
    return printer == &printer_handle ? 1 : fail(ERROR_INVALID_HANDLE);
}

int GetJobA(void *printer, int job_id, int level, void *job, int job_size, int *size_needed)
{
    char path[4096], text[2048], machine[256] = "", *document;
    struct stat info;
    if (printer != &printer_handle)
        return fail(ERROR_INVALID_HANDLE);
    job_path(path, sizeof path, job_id);
    if (level != 1 || read_file(path, text, sizeof text) < 0 || stat(path, &info) != 0)
        return fail(ERROR_INVALID_PARAMETER);
    document = strchr(text, '\n');
    if (!document)
        return fail(ERROR_INVALID_PARAMETER);
    *document++ = '\0';
    document[strcspn(document, "\n")] = '\0';
    gethostname(machine, sizeof machine - 1);
    struct passwd *account = getpwuid(getuid());
    const char *user = account ? account->pw_name : "";

    const char *strings[] = { text, machine, user, document, "RAW" };
    size_t needed = sizeof(JOB_INFO_1);
    for (int i = 0; i < 5; i++)
        needed += strlen(strings[i]) + 1;
    *size_needed = (int)needed;
    if (!job || (size_t)job_size < needed)
        return fail(ERROR_INSUFFICIENT_BUFFER);

    JOB_INFO_1 *info1 = job;
    memset(info1, 0, sizeof *info1);
    char *next = (char *)(info1 + 1);
    char **fields[] = { &info1->printer_name, &info1->machine_name, &info1->user_name, &info1->document, &info1->data_type };
    for (int i = 0; i < 5; i++)
    {
        *fields[i] = strcpy(next, strings[i]);
        next += strlen(strings[i]) + 1;
    }
    info1->job_id = (uint32_t)job_id;
    info1->priority = 1;
    info1->position = 1;
    struct tm utc;
    gmtime_r(&info.st_mtime, &utc);
    info1->submitted = (SYSTEMTIME){ utc.tm_year + 1900, utc.tm_mon + 1, utc.tm_wday, utc.tm_mday, utc.tm_hour, utc.tm_min, utc.tm_sec, 0 };
    return 1;
}

int SetJob(void *printer, int job_id, int level, void *job, int command)
{
    char path[4096];
    if (printer != &printer_handle)
        return fail(ERROR_INVALID_HANDLE);
    job_path(path, sizeof path, job_id);
    if (access(path, F_OK) != 0)
        return fail(ERROR_INVALID_PARAMETER);
    if (command == JOB_CONTROL_DELETE && unlink(path) != 0)
        return fail(ERROR_INVALID_PARAMETER);
    return 1;
}

int GetDefaultPrinterA(char *buffer, int *buffer_size)
{
    char path[4096], name[1024];
    spool_path(path, sizeof path, "default-printer");
    long length = read_file(path, name, sizeof name);
    if (length <= 0)
        return fail(ERROR_FILE_NOT_FOUND);
    if (!buffer || *buffer_size < length + 1)
    {
        *buffer_size = (int)length + 1;
        return fail(ERROR_INSUFFICIENT_BUFFER);
    }
    memcpy(buffer, name, (size_t)length + 1);
    *buffer_size = (int)length + 1;
    return 1;
}

int SetDefaultPrinterA(const char *name)
{
    char path[4096];
    if (!name || !*name)
        return fail(ERROR_INVALID_PRINTER_NAME);
    spool_path(path, sizeof path, "");
    mkdir(path, 0700);
    spool_path(path, sizeof path, "default-printer");
    FILE *file = fopen(path, "wb");
    if (!file)
        return 0;
    fputs(name, file);
    return fclose(file) == 0;
}
