/* Stand-in for the Kaifa PIN pad's host library Kaifa.dll (004's KaifaWrapper), on OpenSSL's
   libcrypto. Built as libKaifa.so. Keys are 8 (DES), 16 (double-length) or 24 bytes (triple-length
   3DES); sdk_3des_ecb takes a double-length key. CRC16-CCITT is XMODEM's (polynomial 0x1021, start
   0), high byte first. TR31 makes a TR-31 version A key block (key variant binding): the field
   key length in bits (2 bytes) | key | 6 bytes of padded_data is 3DES-CBC encrypted under
   KBPK^0x45.. with the header's first 8 bytes as IV, and the MAC is the first 4 bytes of the
   3DES CBC-MAC under KBPK^0x4D.. of the 16-byte header and the encrypted field. */
#include <string.h>
#include <openssl/evp.h>

static int tdes(const unsigned char *key, int key_len, const unsigned char *in, int len,
                unsigned char *out, const unsigned char *iv, int enc)
{
    unsigned char k[24];
    int n = 0, m = 0;
    if (!key || len % 8 || (key_len != 8 && key_len != 16 && key_len != 24)) return -1;
    memcpy(k, key, 8);
    memcpy(k + 8, key_len == 8 ? key : key + 8, 8);
    memcpy(k + 16, key_len == 24 ? key + 16 : key, 8);
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    int ok = EVP_CipherInit_ex(ctx, iv ? EVP_des_ede3_cbc() : EVP_des_ede3_ecb(), NULL, k, iv, enc)
        && EVP_CIPHER_CTX_set_padding(ctx, 0) && EVP_CipherUpdate(ctx, out, &n, in, len)
        && EVP_CipherFinal_ex(ctx, out + n, &m);
    EVP_CIPHER_CTX_free(ctx);
    return ok ? 0 : -1;
}

static void hex(const unsigned char *in, int len, char *out)
{
    static const char digits[] = "0123456789ABCDEF";
    for (int i = 0; i < len; i++) {
        out[2 * i] = digits[in[i] >> 4];
        out[2 * i + 1] = digits[in[i] & 15];
    }
}

int sdk_3des_ecb(const unsigned char *in, int length, const unsigned char *key, unsigned char *out, int type)
{
    return tdes(key, 16, in, length, out, NULL, type == 1);
}

int KCV_calc(unsigned char *kcv, const unsigned char *key, int key_length)
{
    unsigned char zeros[8] = {0}, out[8];
    if (tdes(key, key_length, zeros, 8, out, NULL, 1)) return -1;
    memcpy(kcv, out, 3);
    return 0;
}

void Crc16CCITT(const unsigned char *data, int len, unsigned char *crc)
{
    unsigned int reg = 0;
    for (int i = 0; i < len; i++) {
        reg ^= data[i] << 8;
        for (int b = 0; b < 8; b++) reg = reg & 0x8000 ? (reg << 1) ^ 0x1021 : reg << 1;
    }
    crc[0] = reg >> 8 & 0xFF;
    crc[1] = reg & 0xFF;
}

int TR31(const unsigned char *header, const unsigned char *key, int len, const unsigned char *kbpk,
         char *header_ascii, char *enc_key_ascii, char *mac_ascii, const unsigned char *padded_data, int mode)
{
    unsigned char kbek[16], kbmk[16], field[40], enc[40], mac_in[56], mac[56];
    int field_len = 2 + len + 6;
    (void)mode; /* the block is made the same way for either mode the program passes */
    if (!key || (len != 8 && len != 16 && len != 24)) return -1;
    for (int i = 0; i < 16; i++) {
        kbek[i] = kbpk[i] ^ 0x45;
        kbmk[i] = kbpk[i] ^ 0x4D;
    }
    field[0] = (len * 8) >> 8;
    field[1] = (len * 8) & 0xFF;
    memcpy(field + 2, key, len);
    memcpy(field + 2 + len, padded_data, 6);
    unsigned char zeros[8] = {0};
    memcpy(mac_in, header, 16);
    if (tdes(kbek, 16, field, field_len, enc, header, 1)) return -1;
    memcpy(mac_in + 16, enc, field_len);
    if (tdes(kbmk, 16, mac_in, 16 + field_len, mac, zeros, 1)) return -1;
    memcpy(header_ascii, header, 16);
    hex(enc, field_len, enc_key_ascii);
    hex(mac + 16 + field_len - 8, 4, mac_ascii);
    return 0;
}

int sum(int a, int b, int *res)
{
    *res = a + b;
    return 0;
}
