/* Stand-in for PLQ20W32.dll, the Epson PLQ-20/22 passbook printer's library: the calls
 * ftrScanClass makes through EpsonPLQ22CSWrapper (PrtOpen is its ordinal #1, mapped by a dllentry
 * in ftrScanCom.dll.config). What the printer is sent is appended to the spool file PLQ20_SPOOL
 * (environment, default plq20.prn in the working directory): the text as written, font, CPI and
 * LPI as their ESC/P commands (ESC k n, ESC P/M/g for 10/12/15 CPI, ESC 3 n for n/180 inch), the
 * eject as a form feed. PLQ20_STATE=noprinter makes PrtOpen fail, PLQ20_STATE=nopaper makes
 * PrtPaperStatus report no passbook inserted. Every call returns 0 on success. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define PRT_ERROR 1

static FILE *spool;

static int state(const char *value)
{
    const char *s = getenv("PLQ20_STATE");
    return s && strcmp(s, value) == 0;
}

static int send(const char *data, size_t len)
{
    if (!spool || fwrite(data, 1, len, spool) != len) return PRT_ERROR;
    return fflush(spool) == 0 ? 0 : PRT_ERROR;
}

unsigned short PrtOpen(const char *port)
{
    const char *path = getenv("PLQ20_SPOOL");
    if (state("noprinter")) return PRT_ERROR;
    if (!spool) spool = fopen(path && *path ? path : "plq20.prn", "ab");
    return spool ? 0 : PRT_ERROR;
}

unsigned short PrtClose(void)
{
    if (spool) fclose(spool);
    spool = NULL;
    return 0;
}

unsigned short PrtWrite(const char *data, unsigned int len)
{
    return send(data, len);
}

unsigned short PrtEject(void)
{
    return send("\f", 1);
}

int PrtSetFont(int font)
{
    char esc[] = { 27, 'k', (char)font };
    return send(esc, sizeof esc);
}

int PrtSetCPI(int cpi)
{
    char esc[] = { 27, cpi == 10 ? 'P' : cpi == 12 ? 'M' : cpi == 15 ? 'g' : 0 };
    return esc[1] ? send(esc, sizeof esc) : PRT_ERROR;
}

int PrtSetLPI(int lpi)
{
    char esc[] = { 27, '3', (char)(lpi > 0 ? 180 / lpi : 0) };
    return lpi > 0 && lpi <= 180 ? send(esc, sizeof esc) : PRT_ERROR;
}

/* 0: a passbook is in the printer, 1: none. */
int PrtPaperStatus(int *paper)
{
    if (!spool) return PRT_ERROR;
    *paper = state("nopaper") ? 1 : 0;
    return 0;
}
