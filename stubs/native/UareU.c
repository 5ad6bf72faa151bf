/* Stand-in for the DigitalPersona U.are.U 4500 scanner's library as the URU wrapper calls it: a
 * capture of the finger on the scanner (FINGER_IMAGE, see fingerprint.h), its ISO template (as
 * MorphoDLL.c describes) and its NFIQ quality. */
#include "fingerprint.h"

#define WIDTH 352
#define HEIGHT 384

/* Returns 0, or -1 when no finger came within the timeout (ms). */
int CaptureFinger(int timeout, unsigned char *iso, unsigned *isoLength, unsigned *quality)
{
    unsigned char image[WIDTH * HEIGHT];
    float confidence;
    if (finger_image(image, WIDTH, HEIGHT) != 0) return -1;
    *isoLength = make_template(image, WIDTH, HEIGHT, iso);
    *quality = nfiq(image, WIDTH, HEIGHT, &confidence);
    return 0;
}
