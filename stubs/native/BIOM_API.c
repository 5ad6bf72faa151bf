/* Stand-in for BIOM_API.dll, the PB510 fingerprint scanner's library: the calls the PB510 wrapper
 * makes. GetFeature captures the finger on the scanner (FINGER_IMAGE, see fingerprint.h); then
 * Feature is its ISO template (as MorphoDLL.c describes) in Base64, NFIQValue its NFIQ quality
 * and GetBMPImageData the image as an 8-bit BMP in Base64. With no finger NFIQValue is 0 and
 * ErrorCode -1 (timeout). The settings (log, encryption, session, window) change nothing here. */
#include "fingerprint.h"

#define WIDTH 256
#define HEIGHT 360
#define BMP_HEADER (54 + 1024)

static unsigned char image[WIDTH * HEIGHT], bmp[BMP_HEADER + WIDTH * HEIGHT];
static char feature[4096], bmpBase64[(sizeof bmp + 2) / 3 * 4 + 1];
static int quality, error = -1;

void EnableLog(int enable) { }
void EnableEncryption(int required) { }
void SessionID(const char *id) { }
void TimeStamp(const char *timeStamp) { }
void WindowTitle(const char *title) { }
void IsGUIRequired(int required) { }
int NFIQValue(void) { return quality; }
int ErrorCode(void) { return error; }
const char *Feature(void) { return feature; }
const char *GetBMPImageData(void) { return bmpBase64; }
const char *SerialNumber(void) { return "PB510-0001"; }

static void base64(const unsigned char *in, int n, char *out)
{
    static const char digits[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    int i;
    for (i = 0; i < n; i += 3) {
        unsigned v = in[i] << 16 | (i + 1 < n ? in[i + 1] << 8 : 0) | (i + 2 < n ? in[i + 2] : 0);
        *out++ = digits[v >> 18];
        *out++ = digits[v >> 12 & 63];
        *out++ = i + 1 < n ? digits[v >> 6 & 63] : '=';
        *out++ = i + 2 < n ? digits[v & 63] : '=';
    }
    *out = 0;
}

static void put32(unsigned char *p, unsigned v)
{
    p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24;
}

void GetFeature(const char *userId, int fingerId)
{
    unsigned char iso[1024];
    float confidence;
    int y, i;
    feature[0] = bmpBase64[0] = 0;
    quality = 0;
    error = -1;
    if (finger_image(image, WIDTH, HEIGHT) != 0) return;
    base64(iso, make_template(image, WIDTH, HEIGHT, iso), feature);
    quality = nfiq(image, WIDTH, HEIGHT, &confidence);
    /* BMP: file and info headers, grey palette, rows bottom-up (WIDTH needs no padding). */
    memset(bmp, 0, BMP_HEADER);
    bmp[0] = 'B'; bmp[1] = 'M';
    put32(bmp + 2, sizeof bmp); put32(bmp + 10, BMP_HEADER); put32(bmp + 14, 40);
    put32(bmp + 18, WIDTH); put32(bmp + 22, HEIGHT);
    bmp[26] = 1; bmp[28] = 8;
    put32(bmp + 34, WIDTH * HEIGHT); put32(bmp + 46, 256);
    for (i = 0; i < 256; i++) bmp[54 + 4 * i] = bmp[55 + 4 * i] = bmp[56 + 4 * i] = i;
    for (y = 0; y < HEIGHT; y++) memcpy(bmp + BMP_HEADER + y * WIDTH, image + (HEIGHT - 1 - y) * WIDTH, WIDTH);
    base64(bmp, sizeof bmp, bmpBase64);
    error = 0;
}
