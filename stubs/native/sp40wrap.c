/* Stand-in for sp40wrap.dll, the TVS SP40 passbook printer's library (003's Module2). There is
 * one printer, handle 1. What is written to it is appended to the spool file SP40_SPOOL
 * (environment, default sp40.prn in the working directory). SP40_STATE=noprinter makes the
 * connect fail (no printer). Every call returns 0 on success. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SP40_ERROR 1
#define HANDLE 1

static FILE *spool;
static const char *error = "";

static short fail(const char *text)
{
    error = text;
    return SP40_ERROR;
}

short Sp40wrap_geterrno(char *text, short len)
{
    if (len > 0) snprintf(text, len, "%s", error);
    return 0;
}

short Sp40wrap_initialization(void) { return 0; }
short Sp40wrap_finalization(void) { return 0; }
short Sp40wrap_refreshlist(void) { return 0; }

short Sp40wrap_list(short *count, char *buffer)
{
    const char *s = getenv("SP40_STATE");
    *count = s && strcmp(s, "noprinter") == 0 ? 0 : 1;
    if (*count) strcpy(buffer, "SP40");
    return 0;
}

short Sp40wrap_connect(int *printer, short index)
{
    const char *path = getenv("SP40_SPOOL");
    short count;
    char name[8];
    Sp40wrap_list(&count, name);
    if (index >= count) return fail("printer not connected");
    if (!spool) spool = fopen(path && *path ? path : "sp40.prn", "ab");
    if (!spool) return fail("spool file not writable");
    *printer = HANDLE;
    return 0;
}

short Sp40wrap_disconnect(int *printer)
{
    if (*printer != HANDLE || !spool) return fail("not connected");
    fclose(spool);
    spool = NULL;
    *printer = 0;
    return 0;
}

short Sp40wrap_write(int printer, const char *data, int len, int *written, int timeout)
{
    *written = 0;
    if (printer != HANDLE || !spool) return fail("not connected");
    *written = (int)fwrite(data, 1, len, spool);
    fflush(spool);
    return *written == len ? 0 : fail("write failed");
}

/* The printer sends nothing back. */
short Sp40wrap_read(int printer, char *data, int len, int *read, int timeout)
{
    *read = 0;
    return printer == HANDLE && spool ? 0 : fail("not connected");
}

short Sp40wrap_ioctl(int printer, short command, char *in, char *out)
{
    return printer == HANDLE && spool ? 0 : fail("not connected");
}
