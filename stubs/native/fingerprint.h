/* Shared by the fingerprint scanner stand-ins (MorphoDLL.c, Snfiq.c): a finger image read from a
 * binary PGM file (P5, 8-bit) scaled to the scanner's size, and its ridge orientation field, from
 * which the stand-ins make templates, match them and rate the image's quality. */
#include <math.h>
#include <stdlib.h>
#include <stdio.h>
#include <string.h>

#define BLOCK 16

/* Reads a binary PGM into img (w x h bytes), scaled by nearest neighbour. Returns 0, or -1. */
static inline int load_pgm(const char *path, unsigned char *img, int w, int h)
{
    FILE *f = fopen(path, "rb");
    int pw, ph, maxval, x, y;
    if (!f) return -1;
    if (fscanf(f, "P5 %d %d %d", &pw, &ph, &maxval) != 3 || pw <= 0 || ph <= 0 || maxval <= 0 || maxval > 255) {
        fclose(f);
        return -1;
    }
    fgetc(f);
    unsigned char *src = malloc((size_t)pw * ph);
    size_t n = fread(src, 1, (size_t)pw * ph, f);
    fclose(f);
    if (n != (size_t)pw * ph) {
        free(src);
        return -1;
    }
    for (y = 0; y < h; y++)
        for (x = 0; x < w; x++)
            img[y * w + x] = (unsigned char)(src[(y * ph / h) * pw + x * pw / w] * 255 / maxval);
    free(src);
    return 0;
}

/* The ridge orientation of each BLOCK x BLOCK block, in degrees 0..179, or 255 for a block with no
 * ridges (too little contrast); coherence[] gets how clearly each block has one orientation
 * (0..1). Returns the number of blocks, (w / BLOCK) * (h / BLOCK). */
static inline int orientation_field(const unsigned char *img, int w, int h, unsigned char *angle, float *coherence)
{
    int bw = w / BLOCK, bh = h / BLOCK, bx, by, x, y;
    for (by = 0; by < bh; by++)
        for (bx = 0; bx < bw; bx++) {
            double gxx = 0, gxy = 0, g2 = 0, sum = 0, sum2 = 0;
            for (y = by * BLOCK; y < (by + 1) * BLOCK; y++)
                for (x = bx * BLOCK; x < (bx + 1) * BLOCK; x++) {
                    double v = img[y * w + x];
                    sum += v;
                    sum2 += v * v;
                    if (x == 0 || y == 0 || x == w - 1 || y == h - 1) continue;
                    double gx = (img[y * w + x + 1] - img[y * w + x - 1]) / 2.0;
                    double gy = (img[(y + 1) * w + x] - img[(y - 1) * w + x]) / 2.0;
                    gxx += gx * gx - gy * gy;
                    gxy += 2 * gx * gy;
                    g2 += gx * gx + gy * gy;
                }
            double mean = sum / (BLOCK * BLOCK), deviation = sqrt(sum2 / (BLOCK * BLOCK) - mean * mean);
            int i = by * bw + bx;
            coherence[i] = g2 > 0 ? (float)(sqrt(gxx * gxx + gxy * gxy) / g2) : 0;
            if (deviation < 10) {
                angle[i] = 255;
                coherence[i] = 0;
                continue;
            }
            /* The ridges run across the mean gradient. */
            double degrees = (0.5 * atan2(gxy, gxx) + M_PI / 2) * 180 / M_PI;
            angle[i] = (unsigned char)((int)lround(degrees) % 180);
        }
    return bw * bh;
}

/* The template of the image, as MorphoDLL.c describes it, into t (18 + blocks bytes); returns its
 * length. */
static inline int make_template(const unsigned char *img, int w, int h, unsigned char *t)
{
    int bw = w / BLOCK, bh = h / BLOCK, length = 18 + bw * bh;
    float *coherence = malloc(bw * bh * sizeof(float));
    memcpy(t, "FMR\0 20\0", 8);
    t[8] = length >> 24; t[9] = length >> 16; t[10] = length >> 8; t[11] = length;
    t[12] = w >> 8; t[13] = w & 0xFF; t[14] = h >> 8; t[15] = h & 0xFF;
    t[16] = bw; t[17] = bh;
    orientation_field(img, w, h, t + 18, coherence);
    free(coherence);
    return length;
}

/* The NFIQ quality of the image, 1 best to 5 worst, from how clearly it shows ridges: the share of
 * the image with ridges and how coherent their orientation is there (*mean gets that). */
static inline int nfiq(const unsigned char *img, int w, int h, float *mean)
{
    int n = (w / BLOCK) * (h / BLOCK), i, ridges = 0;
    unsigned char *angle = malloc(n);
    float *coherence = malloc(n * sizeof(float));
    *mean = 0;
    orientation_field(img, w, h, angle, coherence);
    for (i = 0; i < n; i++)
        if (angle[i] != 255) {
            ridges++;
            *mean += coherence[i];
        }
    *mean = ridges ? *mean / ridges : 0;
    free(angle);
    free(coherence);
    if (ridges < n / 5) return 5;
    return *mean >= 0.6f ? 1 : *mean >= 0.45f ? 2 : *mean >= 0.3f ? 3 : *mean >= 0.15f ? 4 : 5;
}

/* The finger on a scanner whose stand-in reads FINGER_IMAGE (environment): that binary PGM file,
 * scaled into img (w x h). Returns 0, or -1 when no finger is on the scanner (unset, unreadable). */
static inline int finger_image(unsigned char *img, int w, int h)
{
    const char *path = getenv("FINGER_IMAGE");
    return path && *path ? load_pgm(path, img, w, h) : -1;
}
