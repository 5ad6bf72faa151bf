/* Stand-in for ftrScanAPI.dll, the Futronic FS80 fingerprint scanner's library: the calls the
 * Futronic wrapper makes. The finger on the scanner is the binary PGM file FINGER_IMAGE
 * (environment; see fingerprint.h); ftrAnsiSdk.c captures it. The device handle is the scanner's
 * image size (width, height, bytes), which ftrAnsiSdk.c and ftrMathApi.c read from it. */
#include <unistd.h>
#include "fingerprint.h"

static int fs80[3] = { 320, 480, 320 * 480 };

void *ftrScanOpenDevice(void) { return fs80; }
void ftrScanCloseDevice(void *device) { }
int ftrScanSetOptions(void *device, unsigned mask, unsigned flags) { return 1; }
int ftrScanSetDiodesStatus(void *device, unsigned char green, unsigned char red) { return 1; }

int ftrScanGetImageSize(void *device, int *size)
{
    memcpy(size, device, sizeof fs80);
    return 1;
}

int ftrScanIsFingerPresent(void *device, void *frameParameters)
{
    const char *path = getenv("FINGER_IMAGE");
    return path && access(path, R_OK) == 0;
}
