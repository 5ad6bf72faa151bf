/* Stand-in for Snfiq.dll, NIST's NFIQ image quality (comp_snfiq), which the Morpho wrapper calls.
 * The quality comes from how clearly the image shows ridges: the share of the image with ridges
 * and how coherent their orientation is there. 1 is the best quality, 5 the worst. */
#include <stdlib.h>
#include "fingerprint.h"

int comp_snfiq(int *onfiq, float *oconf, unsigned char *idata, int iw, int ih, int id, int ippi)
{
    int n = (iw / BLOCK) * (ih / BLOCK), i, ridges = 0;
    unsigned char *angle = malloc(n);
    float *coherence = malloc(n * sizeof(float)), mean = 0;
    if (id != 8) return -1;
    orientation_field(idata, iw, ih, angle, coherence);
    for (i = 0; i < n; i++)
        if (angle[i] != 255) {
            ridges++;
            mean += coherence[i];
        }
    mean = ridges ? mean / ridges : 0;
    if (ridges < n / 5) *onfiq = 5;
    else if (mean >= 0.6f) *onfiq = 1;
    else if (mean >= 0.45f) *onfiq = 2;
    else if (mean >= 0.3f) *onfiq = 3;
    else if (mean >= 0.15f) *onfiq = 4;
    else *onfiq = 5;
    *oconf = mean;
    free(angle);
    free(coherence);
    return 0;
}
