/* Stand-in for Snfiq.dll, NIST's NFIQ image quality (comp_snfiq), which the Morpho wrapper calls.
 * The quality comes from how clearly the image shows ridges: the share of the image with ridges
 * and how coherent their orientation is there. 1 is the best quality, 5 the worst. */
#include <stdlib.h>
#include "fingerprint.h"

int comp_snfiq(int *onfiq, float *oconf, unsigned char *idata, int iw, int ih, int id, int ippi)
{
    if (id != 8) return -1;
    *onfiq = nfiq(idata, iw, ih, oconf);
    return 0;
}
