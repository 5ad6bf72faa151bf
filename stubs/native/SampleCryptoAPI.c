/* Stand-in for the native SampleCryptoAPI.dll that SampleCryptoAPINetWrapper calls, on OpenSSL's
   libcrypto. Built as libSampleCryptoAPI.so; SampleCryptoAPINetWrapper.dll.config maps the DLL's
   decorated names to the plain names here.
   A session holds: its own key and certificate (PKCS#12), the trusted X.509 certificate that
   signatures must verify against (the signer's own certificate or its issuer), the CUCam X.509
   certificate that SignAndEncrypt encrypts for, and the CRCust PKCS#8 key that
   EncryptUserNonVolatileInfo encrypts for. Signed and encrypted messages are CMS (DER); user info
   is RSA-OAEP encrypted. Certificates and keys are read as PEM or DER. Outputs are malloc'd and
   given back with FreeOutputMessageAPI. Errors are the EErrors codes (IriCAMM_ERR). */
#include <stdlib.h>
#include <string.h>
#include <openssl/cms.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <openssl/pkcs12.h>
#include <openssl/rsa.h>
#include <openssl/x509.h>

enum EErrors {
    IRICAMM_OK, IRICAMM_INVALID_HANDLE, IRICAMM_INVALID_PARAMETER, IRICAMM_OUTOFMEMORY,
    IRICAMM_NOT_ENOUGH_MEMORY, IRICAMM_IO_FAILED, IRISEC_INIT_FAIL, IRISEC_BAD_PASSWORD,
    IRISEC_BAD_LEN, IRISEC_BAD_DATA, IRISEC_BAD_ALGID, IRISEC_BAD_KEY, IRISEC_BAD_SIG,
    IRISEC_ENCRYPT_ERROR, IRISEC_DECRYPT_ERROR, IRISEC_IMPORT_ERROR, IRISEC_EXPORT_ERROR,
    IRISEC_KEYGEN_ERROR, IRISEC_HASH_ERROR, IRISEC_SIG_ERROR, IRISEC_FAIL
};

typedef struct SampleCryptoAPI {
    EVP_PKEY *key;      /* own key and certificate: Sign, SignAndEncrypt, DecryptAndVerify */
    X509 *cert;
    X509 *trusted;      /* Verify, DecryptAndVerify */
    X509 *camera;       /* SignAndEncrypt's recipient */
    EVP_PKEY *customer; /* EncryptUserNonVolatileInfo's recipient */
} SampleCryptoAPI;

SampleCryptoAPI *CreateCryptoInstanceAPI(void) { return calloc(1, sizeof(SampleCryptoAPI)); }

void DeleteCryptoInstanceAPI(SampleCryptoAPI **s)
{
    if (!s || !*s) return;
    EVP_PKEY_free((*s)->key);
    X509_free((*s)->cert);
    X509_free((*s)->trusted);
    X509_free((*s)->camera);
    EVP_PKEY_free((*s)->customer);
    free(*s);
    *s = NULL;
}

void FreeOutputMessageAPI(SampleCryptoAPI *s, unsigned char **out)
{
    if (out) { free(*out); *out = NULL; }
}

static int check(SampleCryptoAPI *s, const unsigned char *in, int n)
{
    return !s ? IRICAMM_INVALID_HANDLE : !in || n <= 0 ? IRICAMM_INVALID_PARAMETER : IRICAMM_OK;
}

static int import_x509(SampleCryptoAPI *s, X509 **slot, const unsigned char *p, int n)
{
    int err = check(s, p, n);
    if (err) return err;
    BIO *b = BIO_new_mem_buf(p, n);
    X509 *x = PEM_read_bio_X509(b, NULL, NULL, NULL);
    BIO_free(b);
    if (!x) x = d2i_X509(NULL, &p, n);
    if (!x) return IRISEC_IMPORT_ERROR;
    X509_free(*slot);
    *slot = x;
    return IRICAMM_OK;
}

int ImportX509CertificateAPI(SampleCryptoAPI *s, const unsigned char *p, int n)
{
    return import_x509(s, s ? &s->trusted : NULL, p, n);
}

int ImportCUCamX509API(SampleCryptoAPI *s, const unsigned char *p, int n)
{
    return import_x509(s, s ? &s->camera : NULL, p, n);
}

int ImportCRCustPKCS8API(SampleCryptoAPI *s, const unsigned char *p, int n)
{
    int err = check(s, p, n);
    if (err) return err;
    BIO *b = BIO_new_mem_buf(p, n);
    PKCS8_PRIV_KEY_INFO *p8 = PEM_read_bio_PKCS8_PRIV_KEY_INFO(b, NULL, NULL, NULL);
    BIO_free(b);
    if (!p8) p8 = d2i_PKCS8_PRIV_KEY_INFO(NULL, &p, n);
    EVP_PKEY *key = p8 ? EVP_PKCS82PKEY(p8) : NULL;
    PKCS8_PRIV_KEY_INFO_free(p8);
    if (!key) return IRISEC_IMPORT_ERROR;
    EVP_PKEY_free(s->customer);
    s->customer = key;
    return IRICAMM_OK;
}

/* The password is nPassword bytes, not terminated; none (null, 0) is the empty password. */
int ImportPKCS12CertificateAPI(SampleCryptoAPI *s, const unsigned char *password, int nPassword,
                               const unsigned char *p, int n)
{
    int err = check(s, p, n);
    if (err) return err;
    if (nPassword < 0 || (nPassword && !password)) return IRICAMM_INVALID_PARAMETER;
    char *pw = calloc(1, nPassword + 1);
    if (!pw) return IRICAMM_OUTOFMEMORY;
    if (nPassword) memcpy(pw, password, nPassword);
    PKCS12 *p12 = d2i_PKCS12(NULL, &p, n);
    EVP_PKEY *key = NULL;
    X509 *cert = NULL;
    if (!p12) err = IRISEC_IMPORT_ERROR;
    else if (PKCS12_mac_present(p12) && !PKCS12_verify_mac(p12, pw, -1)
             && !(!nPassword && PKCS12_verify_mac(p12, NULL, 0))) err = IRISEC_BAD_PASSWORD;
    else if (!PKCS12_parse(p12, pw, &key, &cert, NULL) || !key || !cert) err = IRISEC_IMPORT_ERROR;
    PKCS12_free(p12);
    OPENSSL_clear_free(pw, nPassword + 1);
    if (err) { EVP_PKEY_free(key); X509_free(cert); return err; }
    EVP_PKEY_free(s->key);
    X509_free(s->cert);
    s->key = key;
    s->cert = cert;
    return IRICAMM_OK;
}

/* CMS SignedData of the message (content included, with the signer's certificate). */
static int sign(SampleCryptoAPI *s, const unsigned char *in, int n, BIO *out)
{
    if (!s->key || !s->cert) return IRISEC_BAD_KEY;
    BIO *b = BIO_new_mem_buf(in, n);
    CMS_ContentInfo *cms = CMS_sign(s->cert, s->key, NULL, b, CMS_BINARY);
    int ok = cms && i2d_CMS_bio(out, cms);
    CMS_ContentInfo_free(cms);
    BIO_free(b);
    return ok ? IRICAMM_OK : IRISEC_SIG_ERROR;
}

/* Checks a CMS SignedData against the trusted certificate; its content goes to out. */
static int verify(SampleCryptoAPI *s, const unsigned char *in, int n, BIO *out)
{
    if (!s->trusted) return IRISEC_BAD_KEY;
    CMS_ContentInfo *cms = d2i_CMS_ContentInfo(NULL, &in, n);
    if (!cms) return IRISEC_BAD_DATA;
    X509_STORE *store = X509_STORE_new();
    int ok = store && X509_STORE_add_cert(store, s->trusted)
             && CMS_verify(cms, NULL, store, NULL, out, CMS_BINARY);
    X509_STORE_free(store);
    CMS_ContentInfo_free(cms);
    return ok ? IRICAMM_OK : IRISEC_BAD_SIG;
}

/* CMS EnvelopedData (AES-256) for the CUCam certificate of the message signed as by sign. */
static int sign_and_encrypt(SampleCryptoAPI *s, const unsigned char *in, int n, BIO *out)
{
    if (!s->camera) return IRISEC_BAD_KEY;
    BIO *signed_ = BIO_new(BIO_s_mem());
    int err = signed_ ? sign(s, in, n, signed_) : IRICAMM_OUTOFMEMORY;
    if (!err) {
        STACK_OF(X509) *to = sk_X509_new_null();
        CMS_ContentInfo *cms = to && sk_X509_push(to, s->camera)
            ? CMS_encrypt(to, signed_, EVP_aes_256_cbc(), CMS_BINARY) : NULL;
        if (!cms || !i2d_CMS_bio(out, cms)) err = IRISEC_ENCRYPT_ERROR;
        CMS_ContentInfo_free(cms);
        sk_X509_free(to);
    }
    BIO_free(signed_);
    return err;
}

/* Opens what sign_and_encrypt made for this session's certificate, then verifies it. */
static int decrypt_and_verify(SampleCryptoAPI *s, const unsigned char *in, int n, BIO *out)
{
    if (!s->key || !s->cert) return IRISEC_BAD_KEY;
    CMS_ContentInfo *cms = d2i_CMS_ContentInfo(NULL, &in, n);
    if (!cms) return IRISEC_BAD_DATA;
    BIO *plain = BIO_new(BIO_s_mem());
    int err = !plain ? IRICAMM_OUTOFMEMORY
        : CMS_decrypt(cms, s->key, s->cert, NULL, plain, CMS_BINARY) ? IRICAMM_OK : IRISEC_DECRYPT_ERROR;
    if (!err) {
        char *p;
        long len = BIO_get_mem_data(plain, &p);
        err = verify(s, (unsigned char *)p, (int)len, out);
    }
    BIO_free(plain);
    CMS_ContentInfo_free(cms);
    return err;
}

/* RSA-OAEP for the CRCust key: the info must fit one block. */
static int encrypt_user_info(SampleCryptoAPI *s, const unsigned char *in, int n, BIO *out)
{
    if (!s->customer) return IRISEC_BAD_KEY;
    EVP_PKEY_CTX *ctx = EVP_PKEY_CTX_new(s->customer, NULL);
    unsigned char *buf = NULL;
    size_t len = 0;
    int err = IRICAMM_OK;
    if (!ctx || EVP_PKEY_encrypt_init(ctx) <= 0
        || EVP_PKEY_CTX_set_rsa_padding(ctx, RSA_PKCS1_OAEP_PADDING) <= 0) err = IRISEC_BAD_ALGID;
    else if (n > EVP_PKEY_get_size(s->customer) - 42) err = IRISEC_BAD_LEN;
    else if (EVP_PKEY_encrypt(ctx, NULL, &len, in, n) <= 0 || !(buf = malloc(len))
             || EVP_PKEY_encrypt(ctx, buf, &len, in, n) <= 0 || BIO_write(out, buf, (int)len) != (int)len)
        err = IRISEC_ENCRYPT_ERROR;
    free(buf);
    EVP_PKEY_CTX_free(ctx);
    return err;
}

/* Runs an operation into memory and hands its output back as a malloc'd block. */
static int run(SampleCryptoAPI *s, const unsigned char *in, int n, unsigned char **out, int *nOut,
               int (*op)(SampleCryptoAPI *, const unsigned char *, int, BIO *))
{
    if (!out || !nOut) return IRICAMM_INVALID_PARAMETER;
    *out = NULL;
    *nOut = 0;
    int err = check(s, in, n);
    if (err) return err;
    BIO *b = BIO_new(BIO_s_mem());
    err = b ? op(s, in, n, b) : IRICAMM_OUTOFMEMORY;
    if (!err) {
        char *p;
        long len = BIO_get_mem_data(b, &p);
        if (!(*out = malloc(len ? len : 1))) err = IRICAMM_OUTOFMEMORY;
        else { memcpy(*out, p, len); *nOut = (int)len; }
    }
    BIO_free(b);
    return err;
}

int SignAPI(SampleCryptoAPI *s, const unsigned char *in, int n, unsigned char **out, int *nOut)
{
    return run(s, in, n, out, nOut, sign);
}

int VerifyAPI(SampleCryptoAPI *s, const unsigned char *in, int n)
{
    int err = check(s, in, n);
    return err ? err : verify(s, in, n, NULL);
}

int SignAndEncryptAPI(SampleCryptoAPI *s, const unsigned char *in, int n, unsigned char **out, int *nOut)
{
    return run(s, in, n, out, nOut, sign_and_encrypt);
}

int DecryptAndVerifyAPI(SampleCryptoAPI *s, const unsigned char *in, int n, unsigned char **out, int *nOut)
{
    return run(s, in, n, out, nOut, decrypt_and_verify);
}

int EncryptUserNonVolatileInfoAPI(SampleCryptoAPI *s, const unsigned char *in, int n, unsigned char **out, int *nOut)
{
    return run(s, in, n, out, nOut, encrypt_user_info);
}
