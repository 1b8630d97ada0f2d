/* Stand-in for the host's native file-transfer client library: HTTP(S), FTP and SMTP transfers
 * over libcurl, one easy handle per client. Strings arrive as UTF-16 (an empty string counts as
 * none). Calls return 0 or a libcurl error code, which GetLastClientError and
 * GetLastClientStrError report until the next call. The host's certificate files under
 * /data/system/security/ are the settings files copied beside this library (security/). */
#define _GNU_SOURCE
#include <curl/curl.h>
#include <ctype.h>
#include <dlfcn.h>
#include <net/if.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <uchar.h>

/* The library's callbacks: stream(buffer, size, nmemb, data) returns the bytes it took or gave;
 * progress(data, total, now) and sslctx(curl, SSL_CTX *, data) return non-zero to stop. */
typedef int (*stream_fn)(char *buf, int size, int nmemb, void *data);
typedef int (*progress_fn)(void *data, double total, double now);
typedef int (*sslctx_fn)(CURL *curl, void *ssl_ctx, void *data);

enum { CMD_HEAD, CMD_GET, CMD_PUT, CMD_POST, CMD_DELETE, CMD_PATCH }; /* FTCCmdRequest */

typedef struct {
    CURL *curl;
    int refs;                            /* the owner plus a running transfer */
    volatile int stopped;                /* set by Abort and DestroyClient */
    CURLcode last;
    char err[CURL_ERROR_SIZE];
    stream_fn wr, rd, hd;                /* response body, request body, header lines */
    void *wrd, *rdd, *hdd;
    progress_fn progress;
    void *progress_data;
    double progress_every, progress_next;
    sslctx_fn sslctx;
    void *sslctx_data;
    struct curl_slist *headers, *rcpts;  /* headers last for one transfer */
    long postsize;                       /* -1: unknown, sent chunked; also one transfer */
    int include_headers;
} Client;

static char *utf8(const char16_t *s)
{
    if (!s || !*s)
        return NULL;
    size_t n = 0;
    while (s[n])
        n++;
    static const unsigned char lead[] = { 0, 0xC0, 0xE0, 0xF0 };
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        unsigned c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        int k = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3; /* continuation bytes */
        *o++ = lead[k] | c >> 6 * k;
        while (k--)
            *o++ = 0x80 | (c >> 6 * k & 0x3F);
    }
    *o = 0;
    return out;
}

static int ret(Client *c, CURLcode r)
{
    c->err[0] = 0;
    return c->last = r;
}

static char *host_path(char *p)
{
    static const char root[] = "/data/system/security/";
    Dl_info self;
    if (!p || strncmp(p, root, sizeof root - 1) || !dladdr((void *)host_path, &self))
        return p;
    const char *dir = strrchr(self.dli_fname, '/');
    int n = dir ? (int)(dir - self.dli_fname) : 1;
    char *out = malloc(n + strlen(p) + 16);
    sprintf(out, "%.*s/security/%s", n, dir ? self.dli_fname : ".", p + sizeof root - 1);
    free(p);
    return out;
}

static int set_str(Client *c, CURLoption opt, const char16_t *s)
{
    char *v = host_path(utf8(s));
    int r = ret(c, curl_easy_setopt(c->curl, opt, v));
    free(v);
    return r;
}

static void release(Client *c)
{
    if (__atomic_sub_fetch(&c->refs, 1, __ATOMIC_ACQ_REL))
        return;
    curl_easy_cleanup(c->curl);
    curl_slist_free_all(c->headers);
    curl_slist_free_all(c->rcpts);
    free(c);
}

/* Trampolines from libcurl to the library's callbacks; once stopped they no longer call out. */
static size_t on_write(char *p, size_t n, size_t m, void *cl)
{
    Client *c = cl;
    int r = c->stopped ? 0 : c->wr ? c->wr(p, 1, (int)(n * m), c->wrd) : (int)(n * m);
    return r < 0 ? 0 : (size_t)r;
}

static size_t discard(char *p, size_t n, size_t m, void *cl)
{
    return n * m;
}

static size_t on_read(char *p, size_t n, size_t m, void *cl)
{
    Client *c = cl;
    int r = c->stopped || !c->rd ? CURL_READFUNC_ABORT : c->rd(p, 1, (int)(n * m), c->rdd);
    return r < 0 ? CURL_READFUNC_ABORT : (size_t)r;
}

static size_t on_header(char *p, size_t n, size_t m, void *cl)
{
    Client *c = cl;
    int r = c->stopped ? 0 : c->hd(p, 1, (int)(n * m), c->hdd);
    return r < 0 ? 0 : (size_t)r;
}

static int on_progress(void *cl, curl_off_t dltotal, curl_off_t dlnow, curl_off_t ultotal, curl_off_t ulnow)
{
    Client *c = cl;
    double t;
    if (c->stopped)
        return 1;
    if (!c->progress || curl_easy_getinfo(c->curl, CURLINFO_TOTAL_TIME, &t) || t < c->progress_next)
        return 0;
    c->progress_next = t + c->progress_every;
    return dltotal || dlnow ? c->progress(c->progress_data, dltotal, dlnow)
                            : c->progress(c->progress_data, ultotal, ulnow);
}

static CURLcode on_sslctx(CURL *curl, void *ssl_ctx, void *cl)
{
    Client *c = cl;
    return c->stopped || c->sslctx(curl, ssl_ctx, c->sslctx_data) ? CURLE_ABORTED_BY_CALLBACK : CURLE_OK;
}

/* Runs one transfer: the body goes to and comes from the library's callbacks, or else to or from
 * file (an upload's reply is dropped). The method follows cmd; headers and post field size are
 * used up by it. */
static int run(Client *c, int cmd, FILE *file)
{
    CURL *h = c->curl;
    curl_easy_setopt(h, CURLOPT_WRITEFUNCTION, !file ? on_write : cmd == CMD_GET ? NULL : discard);
    curl_easy_setopt(h, CURLOPT_WRITEDATA, file ? (void *)file : (void *)c);
    curl_easy_setopt(h, CURLOPT_READFUNCTION, file ? NULL : on_read);
    curl_easy_setopt(h, CURLOPT_READDATA, file ? (void *)file : (void *)c);
    curl_easy_setopt(h, CURLOPT_HEADERFUNCTION, !file && c->hd ? on_header : NULL);
    curl_easy_setopt(h, CURLOPT_HEADERDATA, !file && c->hd ? c : NULL);
    curl_easy_setopt(h, CURLOPT_HEADER, (long)(!file && c->include_headers));
    curl_easy_setopt(h, CURLOPT_FAILONERROR, (long)(file != NULL));
    curl_easy_setopt(h, CURLOPT_HTTPHEADER, c->headers);
    curl_easy_setopt(h, CURLOPT_HTTPGET, 1L);
    if (cmd == CMD_HEAD)
        curl_easy_setopt(h, CURLOPT_NOBODY, 1L);
    else if (cmd == CMD_PUT)
        curl_easy_setopt(h, CURLOPT_UPLOAD, 1L);
    else if (cmd != CMD_GET)
        curl_easy_setopt(h, CURLOPT_POST, 1L);
    curl_easy_setopt(h, CURLOPT_CUSTOMREQUEST, cmd == CMD_DELETE ? "DELETE" : cmd == CMD_PATCH ? "PATCH" : NULL);
    curl_easy_setopt(h, CURLOPT_POSTFIELDSIZE_LARGE, (curl_off_t)c->postsize);
    curl_easy_setopt(h, CURLOPT_INFILESIZE_LARGE, (curl_off_t)c->postsize);

    __atomic_add_fetch(&c->refs, 1, __ATOMIC_ACQ_REL);
    c->stopped = 0;
    c->progress_next = 0;
    c->err[0] = 0;
    CURLcode r = curl_easy_perform(h);
    if (r && c->stopped)
        r = CURLE_ABORTED_BY_CALLBACK;
    c->last = r;
    curl_slist_free_all(c->headers);
    c->headers = NULL;
    curl_easy_setopt(h, CURLOPT_HTTPHEADER, NULL);
    c->postsize = -1;
    release(c);
    return r;
}

static int file_transfer(Client *c, const char16_t *url, const char16_t *path, int cmd)
{
    char *p = utf8(path);
    FILE *f = p ? fopen(p, cmd == CMD_GET ? "wb" : "rb") : NULL;
    free(p);
    if (!f)
        return ret(c, cmd == CMD_GET ? CURLE_WRITE_ERROR : CURLE_READ_ERROR);
    int r = set_str(c, CURLOPT_URL, url);
    if (!r) {
        if (cmd != CMD_GET && !fseek(f, 0, SEEK_END)) {
            c->postsize = ftell(f);
            rewind(f);
        }
        r = run(c, cmd, f);
    }
    fclose(f);
    return r;
}

void OnLoad(void)
{
    curl_global_init(CURL_GLOBAL_ALL);
}

Client *CreateClient(void)
{
    Client *c = calloc(1, sizeof *c);
    if (!c || !(c->curl = curl_easy_init())) {
        free(c);
        return NULL;
    }
    c->refs = 1;
    c->postsize = -1;
    CURL *h = c->curl;
    curl_easy_setopt(h, CURLOPT_ERRORBUFFER, c->err);
    curl_easy_setopt(h, CURLOPT_NOSIGNAL, 1L);
    curl_easy_setopt(h, CURLOPT_NOPROGRESS, 0L);
    curl_easy_setopt(h, CURLOPT_XFERINFOFUNCTION, on_progress);
    curl_easy_setopt(h, CURLOPT_XFERINFODATA, c);
    /* Verification is off until asked for: the mail sender turns it on only when the
     * device's SSL-verify setting says so. */
    curl_easy_setopt(h, CURLOPT_SSL_VERIFYPEER, 0L);
    curl_easy_setopt(h, CURLOPT_SSL_VERIFYHOST, 0L);
    return c;
}

void DestroyClient(Client *c)
{
    if (c) {
        c->stopped = 1;
        release(c);
    }
}

unsigned Abort(Client *c)
{
    if (c)
        c->stopped = 1;
    return 0;
}

/* Settings kept on the handle. */
#define STR_SETTING(name, opt) \
    int name(Client *c, const char16_t *s) { return set_str(c, opt, s); }
#define LONG_SETTING(name, type, opt, value) \
    int name(Client *c, type v) { return ret(c, curl_easy_setopt(c->curl, opt, (long)(value))); }

STR_SETTING(SetUserName, CURLOPT_USERNAME)
STR_SETTING(SetPassword, CURLOPT_PASSWORD)
STR_SETTING(SetProxy, CURLOPT_PROXY)
STR_SETTING(SetProxyUserName, CURLOPT_PROXYUSERNAME)
STR_SETTING(SetProxyPassword, CURLOPT_PROXYPASSWORD)
STR_SETTING(SetCACertificate, CURLOPT_CAINFO)
STR_SETTING(SetCAPath, CURLOPT_CAPATH)
STR_SETTING(SetClientCertificate, CURLOPT_SSLCERT)
STR_SETTING(SetSslCertType, CURLOPT_SSLCERTTYPE)
STR_SETTING(SetSslCertPassWd, CURLOPT_KEYPASSWD)
STR_SETTING(SetSslKey, CURLOPT_SSLKEY)
STR_SETTING(SetSslKeyType, CURLOPT_SSLKEYTYPE)
STR_SETTING(SetSslKeyPassWd, CURLOPT_KEYPASSWD)
STR_SETTING(SetUrl, CURLOPT_URL)
STR_SETTING(SetMailOptFrom, CURLOPT_MAIL_FROM)

/* FTCAuthMethod has libcurl's CURLAUTH bit values. */
LONG_SETTING(SetHttpAuthMethod, int, CURLOPT_HTTPAUTH, (unsigned)v)
LONG_SETTING(SetProxyAuthMethod, int, CURLOPT_PROXYAUTH, (unsigned)v)
LONG_SETTING(SetProxyPort, unsigned short, CURLOPT_PROXYPORT, v)
LONG_SETTING(SetPeerVerification, int, CURLOPT_SSL_VERIFYPEER, v != 0)
LONG_SETTING(SetHostVerification, int, CURLOPT_SSL_VERIFYHOST, v ? 2 : 0)
LONG_SETTING(SetVerbose, int, CURLOPT_VERBOSE, v != 0)
LONG_SETTING(SetExtraVerbose, int, CURLOPT_VERBOSE, v != 0)
LONG_SETTING(SetKeepAlive, int, CURLOPT_FORBID_REUSE, v == 0)
LONG_SETTING(SetTimeout, unsigned short, CURLOPT_TIMEOUT, v)
LONG_SETTING(SetReDir, int, CURLOPT_FOLLOWLOCATION, v != 0)
LONG_SETTING(SetMaxReDirs, unsigned short, CURLOPT_MAXREDIRS, v)
LONG_SETTING(SetPort, unsigned short, CURLOPT_PORT, v)
LONG_SETTING(UseSslTlsTransfer, unsigned short, CURLOPT_USE_SSL, v) /* CURLUSESSL_* levels */
LONG_SETTING(SetAddressScope, int, CURLOPT_ADDRESS_SCOPE, v)
LONG_SETTING(SetIPResolve, int, CURLOPT_IPRESOLVE, v)          /* CURL_IPRESOLVE_* values */

int SetProxyType(Client *c, int type)
{
    /* FTCProxyType NONE leaves libcurl's default, HTTP. */
    static const long types[] = { CURLPROXY_HTTP, CURLPROXY_HTTP, CURLPROXY_HTTP_1_0, CURLPROXY_SOCKS4,
                                  CURLPROXY_SOCKS4A, CURLPROXY_SOCKS5, CURLPROXY_SOCKS5_HOSTNAME };
    if (type < 0 || type > 6)
        return ret(c, CURLE_BAD_FUNCTION_ARGUMENT);
    return ret(c, curl_easy_setopt(c->curl, CURLOPT_PROXYTYPE, types[type]));
}

int SetAddressScopeByName(Client *c, const char16_t *name)
{
    char *n = utf8(name);
    unsigned scope = n ? if_nametoindex(n) : 0;
    free(n);
    return ret(c, scope ? curl_easy_setopt(c->curl, CURLOPT_ADDRESS_SCOPE, (long)scope) : CURLE_BAD_FUNCTION_ARGUMENT);
}

int SetBearerAccessToken(Client *c, const char16_t *token)
{
    int r = set_str(c, CURLOPT_XOAUTH2_BEARER, token);
    return r ? r : ret(c, curl_easy_setopt(c->curl, CURLOPT_HTTPAUTH, CURLAUTH_BEARER));
}

int SetIncludeHeaders(Client *c, int include)
{
    c->include_headers = include;
    return ret(c, CURLE_OK);
}

int SetPostFieldSize(Client *c, int size)
{
    c->postsize = size;
    return ret(c, CURLE_OK);
}

/* One header line for the next transfer; line ends are dropped and an empty line is skipped. */
int SetHeader(Client *c, const char16_t *header)
{
    char *h = utf8(header);
    size_t n = h ? strcspn(h, "\r\n") : 0;
    struct curl_slist *l = c->headers;
    if (n) {
        h[n] = 0;
        l = curl_slist_append(c->headers, h);
    }
    free(h);
    if (!l && n)
        return ret(c, CURLE_OUT_OF_MEMORY);
    c->headers = l;
    return ret(c, CURLE_OK);
}

/* The URL given to SetUrl names the host; this only checks that one is given. */
int SetHost(Client *c, const char16_t *host)
{
    return ret(c, host && *host ? CURLE_OK : CURLE_URL_MALFORMAT);
}

int SetResponseCallBack(Client *c, stream_fn f) { c->wr = f; return ret(c, CURLE_OK); }
int SetHeaderCallBack(Client *c, stream_fn f) { c->hd = f; return ret(c, CURLE_OK); }
int SetResponseCallBackData(Client *c, void *d) { c->wrd = d; return ret(c, CURLE_OK); }
int SetRequestCallBackData(Client *c, void *d) { c->rdd = d; return ret(c, CURLE_OK); }
int SetHeaderCallBackData(Client *c, void *d) { c->hdd = d; return ret(c, CURLE_OK); }
int SetSslCtxData(Client *c, void *d) { c->sslctx_data = d; return ret(c, CURLE_OK); }

/* Called with the connection's OpenSSL SSL_CTX * before each TLS handshake. */
int SetSslCtxFunction(Client *c, sslctx_fn f)
{
    c->sslctx = f;
    CURLcode r = curl_easy_setopt(c->curl, CURLOPT_SSL_CTX_FUNCTION, f ? on_sslctx : NULL);
    return ret(c, r ? r : curl_easy_setopt(c->curl, CURLOPT_SSL_CTX_DATA, c));
}

/* Reports progress at most every freq seconds (every time when freq is 0). */
int SetProgressCallBack(Client *c, progress_fn f, void *data, float freq)
{
    c->progress = f;
    c->progress_data = data;
    c->progress_every = freq;
    return ret(c, CURLE_OK);
}

int SetMailRecipientsList(Client *c, const char16_t *to, const char16_t *cc)
{
    const char16_t *lists[] = { to, cc };
    curl_slist_free_all(c->rcpts);
    c->rcpts = NULL;
    for (int i = 0; i < 2; i++) {
        char *s = utf8(lists[i]), *save = NULL;
        for (char *a = s ? strtok_r(s, ";", &save) : NULL; a; a = strtok_r(NULL, ";", &save)) {
            a += strspn(a, " \t");
            for (char *e = a + strlen(a); e > a && isspace((unsigned char)e[-1]);)
                *--e = 0;
            if (*a)
                c->rcpts = curl_slist_append(c->rcpts, a);
        }
        free(s);
    }
    return ret(c, curl_easy_setopt(c->curl, CURLOPT_MAIL_RCPT, c->rcpts));
}

/* Pulls the whole message through rd, then sends it to the URL's server. The message ends with
 * its own end-of-data line, which libcurl adds itself, so that line is dropped. */
int SendMailMessage(Client *c, stream_fn rd, void *data)
{
    char buf[16384], *msg = NULL;
    size_t len = 0;
    int n;
    FILE *m = open_memstream(&msg, &len);
    if (!m)
        return ret(c, CURLE_OUT_OF_MEMORY);
    while ((n = rd(buf, 1, sizeof buf, data)) > 0)
        fwrite(buf, 1, n, m);
    fclose(m);
    if (len >= 5 && !memcmp(msg + len - 5, "\r\n.\r\n", 5))
        len -= 3;
    FILE *f = fmemopen(msg, len, "r");
    int r = f ? run(c, CMD_PUT, f) : ret(c, CURLE_READ_ERROR);
    if (f)
        fclose(f);
    free(msg);
    return r;
}

/* The streaming path: the response body goes to in, the request body comes from out and header
 * lines go to head, with the data pointers set by Set*CallBackData and the URL set by SetUrl. */
int DoCmd(Client *c, stream_fn in, stream_fn out, stream_fn head, int cmd)
{
    c->wr = in;
    c->rd = out;
    c->hd = head;
    return run(c, cmd, NULL);
}

/* The request body comes through rd with request_data; the response goes to the response
 * callback with response_data (the library passes the response first). Header lines go to the
 * header callback, or else, when SetIncludeHeaders asked, only into the response. */
int DispatchRequest(Client *c, stream_fn rd, int cmd, const char16_t *url, void *response_data, void *request_data)
{
    int r = set_str(c, CURLOPT_URL, url);
    if (r)
        return r;
    c->rd = rd;
    c->rdd = request_data;
    c->wrd = response_data;
    if (c->include_headers)
        c->hd = NULL;
    return run(c, cmd, NULL);
}

int GetFileByURL(Client *c, const char16_t *url, const char16_t *path) { return file_transfer(c, url, path, CMD_GET); }
int PutFileByURL(Client *c, const char16_t *url, const char16_t *path) { return file_transfer(c, url, path, CMD_PUT); }
int PostFileByURL(Client *c, const char16_t *url, const char16_t *path) { return file_transfer(c, url, path, CMD_POST); }

/* The URL last used; the text stays owned by the client. */
int GetEffectiveUrl(Client *c, char **url)
{
    *url = NULL;
    return ret(c, curl_easy_getinfo(c->curl, CURLINFO_EFFECTIVE_URL, url));
}

unsigned GetLastClientError(Client *c)
{
    return c->last;
}

int GetLastClientStrError(Client *c, char16_t *msg, unsigned short maxlen)
{
    const char *s = c->last && c->err[0] ? c->err : curl_easy_strerror(c->last);
    if (!msg || !maxlen)
        return CURLE_BAD_FUNCTION_ARGUMENT;
    int i = 0;
    for (; s[i] && i < maxlen - 1; i++)
        msg[i] = (unsigned char)s[i];
    msg[i] = 0;
    return 0;
}
