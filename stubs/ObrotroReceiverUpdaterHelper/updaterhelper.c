/* Stand-in for the updater's native ObrotroReceiverUpdaterHelper.dll, a Windows binary that can't
 * be had: the entry points NativeUpdaterHelper imports, built as libObrotroReceiverUpdaterHelper.so.
 * Its settings and the last check time live in one file, ~/.ObrotroReceiverUpdaterHelper/state
 * (lines of Name=value); WriteUILog appends to UIActivity.log beside it. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

/* The folder is made only when something is written to it. */
static void helper_path(char *buf, size_t size, const char *name, int make)
{
    const char *home = getenv("HOME");
    snprintf(buf, size, "%s/.ObrotroReceiverUpdaterHelper", home ? home : ".");
    if (make)
        mkdir(buf, 0700);
    strncat(buf, "/", size - strlen(buf) - 1);
    strncat(buf, name, size - strlen(buf) - 1);
}

static long read_value(const char *name, long fallback)
{
    char path[4096], line[512];
    size_t len = strlen(name);
    long value = fallback;
    helper_path(path, sizeof path, "state", 0);
    FILE *f = fopen(path, "r");
    if (!f)
        return fallback;
    while (fgets(line, sizeof line, f))
        if (strncmp(line, name, len) == 0 && line[len] == '=')
            value = strtol(line + len + 1, NULL, 10);
    fclose(f);
    return value;
}

static int write_value(const char *name, long value)
{
    char path[4096], line[512], rest[16384] = "";
    size_t len = strlen(name);
    helper_path(path, sizeof path, "state", 1);
    FILE *f = fopen(path, "r");
    if (f) {
        while (fgets(line, sizeof line, f))
            if (!(strncmp(line, name, len) == 0 && line[len] == '=') && strlen(rest) + strlen(line) < sizeof rest)
                strcat(rest, line);
        fclose(f);
    }
    f = fopen(path, "w");
    if (!f)
        return 1;
    fprintf(f, "%s%s=%ld\n", rest, name, value);
    return fclose(f) != 0;
}

/* The text comes as UTF-16 (CharSet.Unicode); it is written to the log as UTF-8. */
void WriteUILog(const uint16_t *log)
{
    char path[4096], stamp[32];
    time_t now = time(NULL);
    helper_path(path, sizeof path, "UIActivity.log", 1);
    FILE *f = fopen(path, "a");
    if (!f)
        return;
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", localtime(&now));
    fprintf(f, "%s ", stamp);
    for (; log && *log; log++) {
        uint32_t c = *log;
        if (c >= 0xD800 && c < 0xDC00 && log[1] >= 0xDC00 && log[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++log - 0xDC00);
        if (c < 0x80)
            fputc((int)c, f);
        else if (c < 0x800)
            fprintf(f, "%c%c", 0xC0 | (c >> 6), 0x80 | (c & 0x3F));
        else if (c < 0x10000)
            fprintf(f, "%c%c%c", 0xE0 | (c >> 12), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
        else
            fprintf(f, "%c%c%c%c", 0xF0 | (c >> 18), 0x80 | ((c >> 12) & 0x3F), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
    }
    fputc('\n', f);
    fclose(f);
}

int GetAutoUpdateState(void *policyinfo)
{
    (void)policyinfo;
    return (int)read_value("AutoUpdateState", 0);
}

unsigned int SetUpdaterCheckTimeAsCurrentTime(void)
{
    return (unsigned int)write_value("LastUpdateCheckTime", (long)time(NULL));
}

/* Nothing is held between calls, so there is nothing to release. */
unsigned int UpdaterCleanUp(void)
{
    return 0;
}

int IsUserAdmin(void)
{
    return geteuid() == 0;
}

int IsShowSFPolicyPopUp(void)
{
    return read_value("ShowSFPolicyPopUp", 0) != 0;
}

/* A machine-wide install is one whose HKLM install key holds an InstallFolder value; Mono keeps
 * HKLM in files under $MONO_REGISTRY_PATH (/etc/mono/registry by default), with the key names in
 * lower case. */
int IsPreviousAdminInstall(void)
{
    char path[4096], line[1024];
    int found = 0;
    const char *store = getenv("MONO_REGISTRY_PATH");
    snprintf(path, sizeof path, "%s/LocalMachine/software/obrotro/install/ica client/values.xml", store ? store : "/etc/mono/registry");
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    while (!found && fgets(line, sizeof line, f))
        found = strstr(line, "name=\"InstallFolder\"") != NULL;
    fclose(f);
    return found;
}
