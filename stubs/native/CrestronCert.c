/* Stand-in for the host's certificate library: hands out the device's trusted CA list, read
 * from the PEM file named by $DEVICE_CA_FILE, else from the system CA bundle. */
#include <errno.h>
#include <stdlib.h>
#include <openssl/err.h>
#include <openssl/pem.h>

typedef struct {
    STACK_OF(X509) *certs;
} CertificateSet;

/* Returns 0 and the list, or the errno of opening the file. */
int GetDeviceCAList(CertificateSet **list)
{
    const char *path = getenv("DEVICE_CA_FILE");
    FILE *f = fopen(path ? path : "/etc/ssl/certs/ca-certificates.crt", "r");
    if (!f)
        return errno;
    CertificateSet *set = malloc(sizeof *set);
    set->certs = sk_X509_new_null();
    X509 *x;
    while ((x = PEM_read_X509(f, NULL, NULL, NULL)))
        sk_X509_push(set->certs, x);
    fclose(f);
    ERR_clear_error(); /* reading stops with an end-of-file error */
    *list = set;
    return 0;
}

void CrestronCertificateSet_Free(CertificateSet *set)
{
    if (set) {
        sk_X509_pop_free(set->certs, X509_free);
        free(set);
    }
}
