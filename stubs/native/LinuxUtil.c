/* Stand-in for the host's native LinuxUtil library: answers the calls the library makes
 * from the host's settings, which live in Mono's file-backed registry
 * ($MONO_REGISTRY_PATH, else /etc/mono/registry), and hands PKCS#12 parsing on to OpenSSL. */
#include <openssl/pkcs12.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Whether remote syslog is on: HKLM\Drivers\Builtin\CRESLOG, value LogRemoteSystemEnable. */
unsigned short getRSysLogEnabled(void)
{
    const char *root = getenv("MONO_REGISTRY_PATH");
    char path[4096], text[8192];
    snprintf(path, sizeof path, "%s/LocalMachine/drivers/builtin/creslog/values.xml", root ? root : "/etc/mono/registry");
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    size_t n = fread(text, 1, sizeof text - 1, f);
    fclose(f);
    text[n] = 0;
    char *v = strstr(text, "name=\"LogRemoteSystemEnable\"");
    if (!v || !(v = strchr(v, '>')))
        return 0;
    return (unsigned short)(atoi(v + 1) != 0 || strncmp(v + 1, "True", 4) == 0);
}

/* The FIPS build's PKCS#12 parser: hands on to OpenSSL's. */
int PKCS12_parse_fips(PKCS12 *p12, const char *pass, EVP_PKEY **pkey, X509 **cert, STACK_OF(X509) **ca)
{
    return PKCS12_parse(p12, pass, pkey, cert, ca);
}
