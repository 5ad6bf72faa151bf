/* Stand-in for MorphoDLL.dll, the Morpho (MorphoSmart) fingerprint scanner's library: the calls
 * the Morpho wrapper makes. The finger on the scanner is an image file: MORPHO_FINGER_IMAGES
 * (environment) lists binary PGM files separated by ':', and each capture takes the next one, as
 * a person puts one finger after another; when the list is used up (or unset) no finger comes and
 * the capture times out. A new value of the variable starts again from its first file.
 * The capture gives the 256 x 400 8-bit image and a template made from it: "FMR\0", " 20\0", the
 * total length (4 bytes, big-endian), width and height (2 bytes each), the number of 16-pixel
 * blocks across and down (1 byte each), then each block's ridge orientation in degrees (255: no
 * ridges). Two templates match when their orientations agree over the blocks both have ridges in
 * (mean cos^2 of the difference at least 0.9): the same image matches, another finger does not. */
#include <stdlib.h>
#include "fingerprint.h"

#define SUCCESS 100
#define ERROR_TIMEOUT (-8)
#define ERROR_BAD_IMAGE (-10)
#define ERROR_BAD_TEMPLATE (-11)
#define WIDTH 256
#define HEIGHT 400
#define HEADER 18

static char images[8192];
static int next_image;

int OpenDevice(int param_int)
{
    return SUCCESS;
}

int IntializeUSBDevice(int param_int, char *device_number)
{
    strcpy(device_number, "MSO1300");
    return SUCCESS;
}

int GetUSBDeviceName(int param_int, char *device_serial_no, char *device_serial_properties)
{
    strcpy(device_serial_no, "MSO1300");
    strcpy(device_serial_properties, "MorphoSmart stand-in");
    return SUCCESS;
}

int OpenUSBDevice(int param_int, char *device_serial_no)
{
    return SUCCESS;
}

/* The path of the next finger image into path; 0 when there is none. */
static int next_finger(char *path, size_t size)
{
    const char *list = getenv("MORPHO_FINGER_IMAGES"), *p;
    int i;
    if (!list) return 0;
    if (strcmp(list, images) != 0) {
        snprintf(images, sizeof images, "%s", list);
        next_image = 0;
    }
    for (p = images, i = 0; i < next_image && p; i++) {
        p = strchr(p, ':');
        if (p) p++;
    }
    if (!p || !*p) return 0;
    next_image++;
    size_t n = strcspn(p, ":");
    if (n == 0 || n >= size) return 0;
    memcpy(path, p, n);
    path[n] = 0;
    return 1;
}

int FPCaptureEnrolment(unsigned char *pArray, int *nSize, unsigned char *imgArray, int *imgSize)
{
    char path[4096];
    *nSize = 0;
    *imgSize = 0;
    if (!next_finger(path, sizeof path)) return ERROR_TIMEOUT;
    if (load_pgm(path, imgArray, WIDTH, HEIGHT) != 0) return ERROR_BAD_IMAGE;
    *imgSize = WIDTH * HEIGHT;
    *nSize = make_template(imgArray, WIDTH, HEIGHT, pArray);
    return SUCCESS;
}

static int valid(const unsigned char *t, int length)
{
    return length >= HEADER && memcmp(t, "FMR\0", 4) == 0 && length == HEADER + t[16] * t[17];
}

/* Result is 1 when the two templates are of the same finger, 0 when not. */
int VerifyWithUser(unsigned char *p1Array, int p1lenght, unsigned char *p2Array, int p2lenght, int *Result)
{
    int i, both = 0;
    double agreement = 0;
    if (!valid(p1Array, p1lenght) || !valid(p2Array, p2lenght) || p1lenght != p2lenght) return ERROR_BAD_TEMPLATE;
    for (i = HEADER; i < p1lenght; i++)
        if (p1Array[i] != 255 && p2Array[i] != 255) {
            double c = cos((p1Array[i] - p2Array[i]) * M_PI / 180);
            agreement += c * c;
            both++;
        }
    *Result = both > 0 && agreement / both >= 0.9;
    return SUCCESS;
}
