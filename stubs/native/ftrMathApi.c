/* Stand-in for ftrMathAPI.dll, Futronic's image computations: the NFIQ quality of a captured
 * frame (the device handle's width x height, see ftrScanApi.c), as fingerprint.h rates it. */
#include "fingerprint.h"

int ftrMathScanFrameNfIQ(void *device, const unsigned char *image, void *frameParameters, unsigned *quality, int *error)
{
    const int *imageSize = device;
    float confidence;
    *quality = nfiq(image, imageSize[0], imageSize[1], &confidence);
    *error = 0;
    return 1;
}
