/* Stand-in for ftrAnsiSdk.dll, Futronic's ANSI/ISO template SDK: the calls the Futronic wrapper
 * makes. A template is made from the finger on the scanner (FINGER_IMAGE, see ftrScanApi.c) as
 * MorphoDLL.c describes, the ISO form; the ANSI form has a 2-byte length instead of 4 bytes. */
#include "fingerprint.h"

/* Captures the finger into image (the device handle's width x height) and its ANSI template;
 * size gets the template's length (the wrapper's buffer holds 2048 bytes). */
int ftrAnsiSdkCreateTemplate(void *device, int fingerPosition, unsigned char *image, unsigned char *ansi, int *size)
{
    const int *imageSize = device;
    unsigned char iso[4096];
    if (finger_image(image, imageSize[0], imageSize[1]) != 0) return 0;
    int length = make_template(image, imageSize[0], imageSize[1], iso) - 2;
    memcpy(ansi, iso, 8);
    ansi[8] = length >> 8; ansi[9] = length & 0xFF;
    memcpy(ansi + 10, iso + 12, length - 10);
    *size = length;
    return 1;
}

/* size: the ANSI template's length in, the ISO template's out. */
int ftrAnsiSdkConvertAnsiTemplateToIso(const unsigned char *ansi, unsigned char *iso, int *size)
{
    int length = *size + 2;
    if (*size < 10 || memcmp(ansi, "FMR\0", 4) != 0 || (ansi[8] << 8 | ansi[9]) != *size) return 0;
    memcpy(iso, ansi, 8);
    iso[8] = length >> 24; iso[9] = length >> 16; iso[10] = length >> 8; iso[11] = length;
    memcpy(iso + 12, ansi + 10, *size - 10);
    *size = length;
    return 1;
}
