/* Stand-in for the host's native WebSocket client library (websocketclient), written from
 * its callers in src/CrestronWebSocketClient/WebSocketClient.cs: an RFC 6455 client over
 * sockets, with TLS from OpenSSL and an optional HTTP CONNECT proxy.
 * Sessions are kept in a table under uint32 handles. Each open session has a reader thread
 * that answers pings and queues whole messages; they are taken by WebSocketClientRead or
 * handed to the WebSocketClientReadAsync callback from a dispatch thread. Async writes go
 * through a per-session writer thread, async opens through a thread per call.
 * Strings arrive as NUL-terminated UTF-16; booleans as 4-byte ints; results are the class's
 * WEBSOCKET_RESULT_CODES (>= 0 success, < 0 error). */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <signal.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>
#include <pthread.h>
#include <netdb.h>
#include <arpa/inet.h>
#include <sys/socket.h>
#include <openssl/ssl.h>
#include <openssl/evp.h>
#include <openssl/rand.h>
#include <openssl/sha.h>
#include "utf16.h"

enum { OK = 0, E_READ_SIZE = -2, E_POINTER = -3, E_MEMORY = -4, E_URL = -8, E_HOSTNAME = -7,
       E_LOOKUP = -11, E_PROXY_LOOKUP = -16, E_SOCKET = -17, E_CONNECT = -18, E_TCP_SEND = -19,
       E_SSL_RECV = -20, E_RECV = -21, E_SSL_CTX = -23, E_CERT = -25, E_SSL_CONNECT = -26,
       E_SSL_SEND = -27, E_TOKEN = -28, E_KEY = -29, E_RESPONSE = -30, E_READ_CB_SET = -33,
       E_HANDLE = -36, E_CTLFLAG = -37, E_OPCODE = -38, E_CLOSING = -39 };
enum { SEG_BEGIN, SEG_MIDDLE, SEG_END };

typedef int32_t (*connect_cb)(uint32_t handle, int32_t result);
typedef int32_t (*receive_cb)(uint32_t handle, void *data, uint32_t len, int32_t opcode, int32_t error);
typedef int32_t (*send_cb)(uint32_t handle, int32_t result);

typedef struct Msg { struct Msg *next; int32_t op, err; uint32_t len; unsigned char data[]; } Msg;
typedef struct Job { struct Job *next; send_cb cb; uint32_t op, seg, len; unsigned char data[]; } Job;

typedef struct S {
    struct S *next;
    uint32_t h;
    int refs, fd, tmo;                 /* tmo: poll timeout in ms, -1 once open */
    SSL_CTX *ctx;
    SSL *ssl;
    pthread_mutex_t mu, wmu, iomu;     /* state and queues; whole frames out; the SSL object */
    pthread_cond_t cv;
    pthread_t reader, dispatcher, writer;
    int has_dispatcher, has_writer, dead, stop, close_sent, msg_open;
    Msg *mq, **mq_tail;
    Job *jq, **jq_tail;
    receive_cb rcb;
} S;

static pthread_mutex_t g_mu = PTHREAD_MUTEX_INITIALIZER;
static S *g_sessions;
static uint32_t g_next = 1;

/* ---- strings ---- */

static int empty(const char *s) { return !s || !*s; }

static void base64(char *out, const void *in, int n) { EVP_EncodeBlock((unsigned char *)out, in, n); }

/* ---- session table and references ---- */

static S *get(uint32_t h, int take)
{
    pthread_mutex_lock(&g_mu);
    S **pp = &g_sessions, *s;
    while ((s = *pp) && s->h != h)
        pp = &s->next;
    if (s && take)
        *pp = s->next;          /* the table's reference passes to the caller */
    else if (s)
        s->refs++;
    pthread_mutex_unlock(&g_mu);
    return s;
}

static void put(S *s)
{
    pthread_mutex_lock(&g_mu);
    int last = --s->refs == 0;
    pthread_mutex_unlock(&g_mu);
    if (!last)
        return;
    while (s->mq) { Msg *m = s->mq; s->mq = m->next; free(m); }
    if (s->ssl) SSL_free(s->ssl);
    if (s->ctx) SSL_CTX_free(s->ctx);
    if (s->fd >= 0) close(s->fd);
    pthread_mutex_destroy(&s->mu); pthread_mutex_destroy(&s->wmu); pthread_mutex_destroy(&s->iomu);
    pthread_cond_destroy(&s->cv);
    free(s);
}

/* Starts a session thread that holds its own reference. */
static int spawn(S *s, pthread_t *t, void *(*fn)(void *))
{
    pthread_mutex_lock(&g_mu);
    s->refs++;
    pthread_mutex_unlock(&g_mu);
    if (pthread_create(t, NULL, fn, s) == 0)
        return 1;
    put(s);
    return 0;
}

static void finish(pthread_t t)
{
    if (pthread_equal(t, pthread_self()))
        pthread_detach(t);
    else
        pthread_join(t, NULL);
}

/* ---- raw I/O: the socket is non-blocking; SSL calls are serialised by iomu ---- */

/* op 0 read, 1 write, 2 TLS handshake. Returns bytes moved (1 for the handshake) or -1. */
static int io(S *s, int op, void *b, int n)
{
    for (;;) {
        int r, ev;
        if (s->ssl) {
            pthread_mutex_lock(&s->iomu);
            r = op == 2 ? SSL_connect(s->ssl) : op ? SSL_write(s->ssl, b, n) : SSL_read(s->ssl, b, n);
            int e = r > 0 ? 0 : SSL_get_error(s->ssl, r);
            pthread_mutex_unlock(&s->iomu);
            if (r > 0)
                return r;
            if (e == SSL_ERROR_WANT_READ) ev = POLLIN;
            else if (e == SSL_ERROR_WANT_WRITE) ev = POLLOUT;
            else return -1;
        } else {
            r = op ? send(s->fd, b, n, MSG_NOSIGNAL) : recv(s->fd, b, n, 0);
            if (r > 0)
                return r;
            if (r == 0 || (errno != EAGAIN && errno != EWOULDBLOCK && errno != EINTR))
                return -1;
            ev = op ? POLLOUT : POLLIN;
        }
        struct pollfd p = { s->fd, ev, 0 };
        if (poll(&p, 1, s->tmo) == 0)
            return -1;
    }
}

static int io_all(S *s, int op, void *b, size_t n)
{
    for (size_t k = 0; k < n;) {
        int r = io(s, op, (char *)b + k, n - k > 1 << 30 ? 1 << 30 : (int)(n - k));
        if (r < 0)
            return -1;
        k += r;
    }
    return 0;
}

static int send_err(S *s) { return s->ssl ? E_SSL_SEND : E_TCP_SEND; }
static int recv_err(S *s) { return s->ssl ? E_SSL_RECV : E_RECV; }

/* Reads an HTTP head up to the blank line, one byte at a time so no frame bytes are taken. */
static int read_head(S *s, char *buf, int cap)
{
    int n = 0;
    while (n < 4 || memcmp(buf + n - 4, "\r\n\r\n", 4)) {
        if (n == cap - 1 || io(s, 0, buf + n, 1) < 0)
            return -1;
        n++;
    }
    buf[n] = 0;
    return n;
}

/* Value of header `name` in an HTTP head, copied into out; 0 if absent. */
static int header(const char *head, const char *name, char *out, size_t cap)
{
    size_t k = strlen(name);
    for (const char *l = strstr(head, "\r\n"); l && l[2] != '\r'; l = strstr(l + 2, "\r\n")) {
        if (strncasecmp(l + 2, name, k) || l[2 + k] != ':')
            continue;
        const char *v = l + 3 + k;
        v += strspn(v, " \t");
        size_t n = strcspn(v, "\r");
        while (n && (v[n - 1] == ' ' || v[n - 1] == '\t'))
            n--;
        if (n >= cap)
            n = cap - 1;
        memcpy(out, v, n);
        out[n] = 0;
        return 1;
    }
    return 0;
}

/* ---- frames ---- */

/* Writes one masked frame whose first byte is b0; the caller holds wmu. */
static int frame_locked(S *s, int b0, const unsigned char *d, uint32_t n)
{
    unsigned char b[8192], m[4];
    size_t k = 0;
    b[k++] = b0;
    if (n < 126)
        b[k++] = 0x80 | n;
    else if (n < 65536) {
        b[k++] = 0x80 | 126; b[k++] = n >> 8; b[k++] = n;
    } else {
        b[k++] = 0x80 | 127;
        for (int i = 7; i >= 0; i--)
            b[k++] = i < 4 ? n >> (8 * i) : 0;
    }
    RAND_bytes(m, 4);
    memcpy(b + k, m, 4);
    k += 4;
    for (uint32_t off = 0;;) {
        while (k < sizeof b && off < n) {
            b[k++] = d[off] ^ m[off & 3];
            off++;
        }
        if (io_all(s, 1, b, k) < 0)
            return send_err(s);
        k = 0;
        if (off >= n)
            return (int32_t)n;
    }
}

static int check_write(const void *d, uint32_t n, uint32_t op, int seg)
{
    if (!d && n)
        return E_POINTER;
    if (seg < SEG_BEGIN || seg > SEG_END)
        return E_CTLFLAG;
    if ((op > 2 && op < 8) || op > 10 || (op >= 8 && seg != SEG_END))
        return E_OPCODE;
    return OK;
}

/* One piece of a message: the first piece carries the opcode, later ones are continuations,
 * and END sets FIN. Control frames are always whole and may come between pieces. */
static int write_segment(S *s, const void *d, uint32_t n, uint32_t op, int seg)
{
    pthread_mutex_lock(&s->wmu);
    int b0 = 0x80 | op;
    if (op < 8) {
        b0 = (s->msg_open ? 0 : op) | (seg == SEG_END ? 0x80 : 0);
        s->msg_open = seg != SEG_END;
    }
    int r = frame_locked(s, b0, d, n);
    pthread_mutex_unlock(&s->wmu);
    return r;
}

/* Queues m (if any) and wakes every waiter. */
static void push_msg(S *s, Msg *m)
{
    pthread_mutex_lock(&s->mu);
    if (m) {
        *s->mq_tail = m;
        s->mq_tail = &m->next;
    }
    pthread_cond_broadcast(&s->cv);
    pthread_mutex_unlock(&s->mu);
}

/* Reads frames until close or error: pings are answered, data frames are joined into whole
 * messages and queued. A loss the caller did not start queues a marker with E_RECV. */
static void *reader(void *arg)
{
    S *s = arg;
    Msg *cur = NULL;
    int end_op = 0;
    for (;;) {
        unsigned char h[8], key[4], ctl[125];
        if (io_all(s, 0, h, 2) < 0)
            break;
        int fin = h[0] & 0x80, op = h[0] & 15, masked = h[1] & 0x80;
        uint64_t n = h[1] & 127;
        if (n >= 126) {
            int k = n == 126 ? 2 : 8;
            if (io_all(s, 0, h, k) < 0)
                break;
            n = 0;
            for (int i = 0; i < k; i++)
                n = n << 8 | h[i];
        }
        if (masked && io_all(s, 0, key, 4) < 0)
            break;
        unsigned char *p = ctl;
        if (op < 8) {
            if (op == 0 ? !cur : op > 2)
                break;                                  /* protocol error */
            if (op) {
                free(cur);
                cur = NULL;
            }
            uint64_t have = cur ? cur->len : 0;
            Msg *m = have + n > INT32_MAX ? NULL : realloc(cur, sizeof *m + have + n);
            if (!m)
                break;
            if (!cur)
                *m = (Msg){ NULL, op, 0, 0 };
            cur = m;
            p = cur->data + have;
        } else if (op > 10 || n > 125 || !fin)
            break;
        if (io_all(s, 0, p, n) < 0)
            break;
        if (masked)
            for (uint64_t i = 0; i < n; i++)
                p[i] ^= key[i & 3];
        if (op == 9) {                                  /* ping: pong with the same data */
            pthread_mutex_lock(&s->wmu);
            frame_locked(s, 0x8A, ctl, n);
            pthread_mutex_unlock(&s->wmu);
        } else if (op == 8) {                           /* close: echo the status once */
            pthread_mutex_lock(&s->wmu);
            if (!s->close_sent)
                frame_locked(s, 0x88, ctl, n >= 2 ? 2 : 0);
            s->close_sent = 1;
            pthread_mutex_unlock(&s->wmu);
            end_op = 8;
            break;
        } else if (op < 8) {
            cur->len += n;
            if (fin) {
                cur->next = NULL;
                push_msg(s, cur);
                cur = NULL;
            }
        }
    }
    free(cur);
    shutdown(s->fd, SHUT_RDWR);
    pthread_mutex_lock(&s->mu);
    s->dead = 1;
    Msg *m = s->stop ? NULL : malloc(sizeof *m);
    pthread_mutex_unlock(&s->mu);
    if (m)
        *m = (Msg){ NULL, end_op, E_RECV, 0 };
    push_msg(s, m);
    put(s);
    return NULL;
}

/* Hands queued messages to the ReadAsync callback; stops after the disconnect marker. */
static void *dispatcher(void *arg)
{
    S *s = arg;
    pthread_mutex_lock(&s->mu);
    while (!s->stop) {
        Msg *m = s->mq;
        if (!m) {
            pthread_cond_wait(&s->cv, &s->mu);
            continue;
        }
        if (!m->err && !(s->mq = m->next))
            s->mq_tail = &s->mq;
        pthread_mutex_unlock(&s->mu);
        s->rcb(s->h, m->len ? m->data : NULL, m->len, m->op, m->err);
        pthread_mutex_lock(&s->mu);
        if (m->err)
            break;              /* the marker stays queued for any later Read */
        free(m);
    }
    pthread_mutex_unlock(&s->mu);
    put(s);
    return NULL;
}

/* Sends queued async writes in order, reporting each through its callback. */
static void *writer(void *arg)
{
    S *s = arg;
    pthread_mutex_lock(&s->mu);
    for (;;) {
        Job *j = s->jq;
        if (!j) {
            if (s->stop)
                break;
            pthread_cond_wait(&s->cv, &s->mu);
            continue;
        }
        if (!(s->jq = j->next))
            s->jq_tail = &s->jq;
        pthread_mutex_unlock(&s->mu);
        j->cb(s->h, write_segment(s, j->data, j->len, j->op, j->seg));
        free(j);
        pthread_mutex_lock(&s->mu);
    }
    pthread_mutex_unlock(&s->mu);
    put(s);
    return NULL;
}

/* ---- opening ---- */

typedef struct {
    char *url, *host, *pip, *puser, *ppass, *origin, *proto, *hdr;
    uint32_t port, pport;
    int ssl, verify, keepalive;
    connect_cb cb;
} Req;

static void free_req(Req *q)
{
    free(q->url); free(q->host); free(q->pip); free(q->puser); free(q->ppass);
    free(q->origin); free(q->proto); free(q->hdr);
    free(q);
}

/* ws[s]://host[:port][/path]; an IPv6 host may come bracketed or bare (no port then). */
static int parse_url(const char *url, int *wss, char **host, uint32_t *port, char **path)
{
    const char *a = strstr(url, "://");
    if (!a || (a - url != 2 && a - url != 3) || strncasecmp(url, "wss", a - url))
        return E_URL;
    *wss = a - url == 3;
    a += 3;
    const char *e = a + strcspn(a, "/?#"), *he = e, *c;
    *port = 0;
    if (*a == '[') {
        if (!(he = memchr(a, ']', e - a)))
            return E_URL;
        if (he[1] == ':')
            *port = atoi(he + 2);
        a++;
    } else if ((c = memchr(a, ':', e - a)) && !memchr(c + 1, ':', e - c - 1)) {
        he = c;
        *port = atoi(c + 1);
    }
    if (he == a)
        return E_HOSTNAME;
    *host = strndup(a, he - a);
    size_t pl = strcspn(e, "#");
    if (!(*path = malloc(pl + 2)))
        return E_MEMORY;
    snprintf(*path, pl + 2, "%s%.*s", *e == '/' ? "" : "/", (int)pl, e);
    return *host ? OK : E_MEMORY;
}

static int tcp_connect(const char *host, uint32_t port, int lookup_err, int *fd)
{
    struct addrinfo hints = { .ai_family = AF_UNSPEC, .ai_socktype = SOCK_STREAM }, *res, *ai;
    char ps[12];
    snprintf(ps, sizeof ps, "%u", port);
    if (getaddrinfo(host, ps, &hints, &res))
        return lookup_err;
    int err = E_CONNECT;
    for (ai = res; ai; ai = ai->ai_next) {
        if ((*fd = socket(ai->ai_family, ai->ai_socktype, ai->ai_protocol)) < 0) {
            err = E_SOCKET;
            continue;
        }
        if (connect(*fd, ai->ai_addr, ai->ai_addrlen) == 0)
            break;
        err = E_CONNECT;
        close(*fd);
        *fd = -1;
    }
    freeaddrinfo(res);
    return ai ? OK : err;
}

static int is_ip(const char *h)
{
    unsigned char b[16];
    return inet_pton(AF_INET, h, b) == 1 || inet_pton(AF_INET6, h, b) == 1;
}

static int start_tls(S *s, const char *host, int verify)
{
    struct sigaction sa;
    if (sigaction(SIGPIPE, NULL, &sa) == 0 && sa.sa_handler == SIG_DFL)
        signal(SIGPIPE, SIG_IGN);     /* OpenSSL writes with write(); a dropped peer must not kill us */
    if (!(s->ctx = SSL_CTX_new(TLS_client_method())) || !(s->ssl = SSL_new(s->ctx)))
        return E_SSL_CTX;
    SSL_set_mode(s->ssl, SSL_MODE_ENABLE_PARTIAL_WRITE | SSL_MODE_ACCEPT_MOVING_WRITE_BUFFER);
    if (!is_ip(host))
        SSL_set_tlsext_host_name(s->ssl, host);
    if (verify) {
        SSL_CTX_set_default_verify_paths(s->ctx);
        SSL_set_verify(s->ssl, SSL_VERIFY_PEER, NULL);
        SSL_set1_host(s->ssl, host);
    } else
        SSL_set_verify(s->ssl, SSL_VERIFY_NONE, NULL);
    SSL_set_fd(s->ssl, s->fd);
    if (io(s, 2, NULL, 0) > 0)
        return OK;
    return verify && SSL_get_verify_result(s->ssl) != X509_V_OK ? E_CERT : E_SSL_CONNECT;
}

/* Sends what was written to an open_memstream stream (buf and n are set by fclose). */
static int send_text(S *s, FILE *f, char **buf, size_t *n)
{
    fclose(f);
    int r = *buf && io_all(s, 1, *buf, *n) == 0 ? OK : send_err(s);
    free(*buf);
    return r;
}

static int proxy_connect(S *s, Req *q, const char *hostport)
{
    char *buf = NULL, head[4096];
    size_t n;
    FILE *f = open_memstream(&buf, &n);
    fprintf(f, "CONNECT %s HTTP/1.1\r\nHost: %s\r\n", hostport, hostport);
    if (!empty(q->puser)) {
        char cred[1024], b64[1400];
        int k = snprintf(cred, sizeof cred, "%s:%s", q->puser, q->ppass ? q->ppass : "");
        base64(b64, cred, k < (int)sizeof cred ? k : (int)sizeof cred - 1);
        fprintf(f, "Proxy-Authorization: Basic %s\r\n", b64);
    }
    fputs("\r\n", f);
    int r = send_text(s, f, &buf, &n);
    if (r)
        return r;
    if (read_head(s, head, sizeof head) < 0)
        return E_RECV;
    return strncmp(head, "HTTP/1.", 7) || strncmp(head + 8, " 200", 4) ? E_CONNECT : OK;
}

static int handshake(S *s, Req *q, const char *path, const char *hostport)
{
    unsigned char nonce[16], sha[SHA_DIGEST_LENGTH];
    char key[32], want[80], got[128], head[8192], *buf = NULL;
    size_t n;
    RAND_bytes(nonce, sizeof nonce);
    base64(key, nonce, sizeof nonce);
    FILE *f = open_memstream(&buf, &n);
    fprintf(f, "GET %s HTTP/1.1\r\nHost: %s\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n"
               "Sec-WebSocket-Key: %s\r\nSec-WebSocket-Version: 13\r\n",
            path, empty(q->host) ? hostport : q->host, key);
    if (!empty(q->origin))
        fprintf(f, "Origin: %s\r\n", q->origin);
    if (!empty(q->proto))
        fprintf(f, "Sec-WebSocket-Protocol: %s\r\n", q->proto);
    if (!empty(q->hdr)) {
        for (const char *c = q->hdr; *c; c++) {   /* bare LF line breaks become CRLF */
            if (*c == '\n' && (c == q->hdr || c[-1] != '\r'))
                fputc('\r', f);
            fputc(*c, f);
        }
        fputs("\r\n", f);
    }
    fputs("\r\n", f);
    int r = send_text(s, f, &buf, &n);
    if (r)
        return r;
    if (read_head(s, head, sizeof head) < 0)
        return recv_err(s);
    if (strncmp(head, "HTTP/1.", 7) || strncmp(head + 8, " 101", 4))
        return E_RESPONSE;
    if (!header(head, "Upgrade", got, sizeof got) || strcasecmp(got, "websocket"))
        return E_TOKEN;
    snprintf(want, sizeof want, "%s258EAFA5-E914-47DA-95CA-C5AB0DC85B11", key);
    SHA1((unsigned char *)want, strlen(want), sha);
    base64(want, sha, sizeof sha);
    if (!header(head, "Sec-WebSocket-Accept", got, sizeof got) || strcmp(got, want))
        return E_KEY;
    return OK;
}

static int open_session(Req *q, uint32_t *ph)
{
    char *host = NULL, *path = NULL, hostport[300];
    uint32_t uport;
    int wss, r;
    if (!q->url)
        return E_POINTER;
    if ((r = parse_url(q->url, &wss, &host, &uport, &path))) {
        free(host);
        free(path);
        return r;
    }
    int tls = q->ssl || wss, def = tls ? 443 : 80;
    uint32_t port = q->port ? q->port : uport ? uport : def;
    int v6 = strchr(host, ':') != NULL;
    snprintf(hostport, sizeof hostport, "%s%s%s", v6 ? "[" : "", host, v6 ? "]" : "");
    if (!empty(q->pip) || port != (uint32_t)def)
        snprintf(hostport + strlen(hostport), 12, ":%u", port);

    S *s = calloc(1, sizeof *s);
    if (!s) {
        free(host);
        free(path);
        return E_MEMORY;
    }
    s->refs = 1;
    s->fd = -1;
    s->tmo = 30000;
    s->mq_tail = &s->mq;
    s->jq_tail = &s->jq;
    pthread_mutex_init(&s->mu, NULL); pthread_mutex_init(&s->wmu, NULL); pthread_mutex_init(&s->iomu, NULL);
    pthread_cond_init(&s->cv, NULL);

    if (!empty(q->pip))
        r = tcp_connect(q->pip, q->pport, E_PROXY_LOOKUP, &s->fd);
    else
        r = tcp_connect(host, port, E_LOOKUP, &s->fd);
    if (!r) {
        int one = 1;
        if (q->keepalive)
            setsockopt(s->fd, SOL_SOCKET, SO_KEEPALIVE, &one, sizeof one);
        fcntl(s->fd, F_SETFL, fcntl(s->fd, F_GETFL) | O_NONBLOCK);
        if (!empty(q->pip))
            r = proxy_connect(s, q, hostport);
        if (!r && tls)
            r = start_tls(s, host, q->verify);
        if (!r)
            r = handshake(s, q, path, hostport);
    }
    free(host);
    free(path);
    if (r) {
        put(s);
        return r;
    }
    s->tmo = -1;
    pthread_mutex_lock(&g_mu);
    do
        s->h = g_next++;
    while (s->h == 0 || s->h == 0xFFFFFFFFu);
    pthread_mutex_unlock(&g_mu);
    if (!spawn(s, &s->reader, reader)) {
        put(s);
        return E_MEMORY;
    }
    pthread_mutex_lock(&g_mu);
    s->next = g_sessions;
    g_sessions = s;
    pthread_mutex_unlock(&g_mu);
    *ph = s->h;
    return OK;
}

static void *open_thread(void *arg)
{
    Req *q = arg;
    uint32_t h = 0xFFFFFFFFu;
    int r = open_session(q, &h);
    q->cb(h, r);
    free_req(q);
    return NULL;
}

/* Common body of the twelve open forms: blocking when ph is given, else on a thread that
 * reports through cb. */
static int32_t start(uint32_t port, const uint16_t *url, const uint16_t *host, int ssl, int verify,
                     int keepalive, const uint16_t *pip, uint32_t pport, const uint16_t *puser,
                     const uint16_t *ppass, uint32_t *ph, connect_cb cb, const uint16_t *origin,
                     const uint16_t *proto, const uint16_t *hdr)
{
    if (!ph && !cb)
        return E_POINTER;
    Req *q = calloc(1, sizeof *q);
    if (!q)
        return E_MEMORY;
    *q = (Req){ utf8(url), utf8(host), utf8(pip), utf8(puser), utf8(ppass), utf8(origin), utf8(proto),
                utf8(hdr), port, pport, ssl, verify, keepalive, cb };
    if (ph) {
        int r = open_session(q, ph);
        free_req(q);
        return r;
    }
    pthread_t t;
    if (pthread_create(&t, NULL, open_thread, q)) {
        free_req(q);
        return E_MEMORY;
    }
    pthread_detach(t);
    return OK;
}

/* ---- exported entry points ---- */

typedef const uint16_t *wstr;

int32_t WebSocketClientOpenSession(uint32_t port, wstr url, int ssl, int verify, wstr pip, uint32_t pport,
                                   wstr pu, wstr pp, uint32_t *ph)
{ return start(port, url, NULL, ssl, verify, 0, pip, pport, pu, pp, ph, NULL, NULL, NULL, NULL); }

int32_t WebSocketClientOpenSessionWithHost(uint32_t port, wstr url, wstr host, int ssl, int verify, wstr pip,
                                           uint32_t pport, wstr pu, wstr pp, uint32_t *ph)
{ return start(port, url, host, ssl, verify, 0, pip, pport, pu, pp, ph, NULL, NULL, NULL, NULL); }

int32_t WebSocketClientOpenSessionWithHostAndKeepAlive(uint32_t port, wstr url, wstr host, int ssl, int verify,
                                                       int ka, wstr pip, uint32_t pport, wstr pu, wstr pp,
                                                       uint32_t *ph)
{ return start(port, url, host, ssl, verify, ka, pip, pport, pu, pp, ph, NULL, NULL, NULL, NULL); }

int32_t WebSocketClientOpenSessionEx(uint32_t port, wstr url, int ssl, int verify, wstr pip, uint32_t pport,
                                     wstr pu, wstr pp, uint32_t *ph, wstr origin, wstr proto, wstr hdr)
{ return start(port, url, NULL, ssl, verify, 0, pip, pport, pu, pp, ph, NULL, origin, proto, hdr); }

int32_t WebSocketClientOpenSessionExWithHost(uint32_t port, wstr url, wstr host, int ssl, int verify, wstr pip,
                                             uint32_t pport, wstr pu, wstr pp, uint32_t *ph, wstr origin,
                                             wstr proto, wstr hdr)
{ return start(port, url, host, ssl, verify, 0, pip, pport, pu, pp, ph, NULL, origin, proto, hdr); }

int32_t WebSocketClientOpenSessionExWithHostAndKeepAlive(uint32_t port, wstr url, wstr host, int ssl, int verify,
                                                         int ka, wstr pip, uint32_t pport, wstr pu, wstr pp,
                                                         uint32_t *ph, wstr origin, wstr proto, wstr hdr)
{ return start(port, url, host, ssl, verify, ka, pip, pport, pu, pp, ph, NULL, origin, proto, hdr); }

int32_t WebSocketClientOpenSessionAsync(uint32_t port, wstr url, int ssl, int verify, wstr pip, uint32_t pport,
                                        wstr pu, wstr pp, connect_cb cb)
{ return cb ? start(port, url, NULL, ssl, verify, 0, pip, pport, pu, pp, NULL, cb, NULL, NULL, NULL) : E_POINTER; }

int32_t WebSocketClientOpenSessionAsyncWithHost(uint32_t port, wstr url, wstr host, int ssl, int verify, wstr pip,
                                                uint32_t pport, wstr pu, wstr pp, connect_cb cb)
{ return cb ? start(port, url, host, ssl, verify, 0, pip, pport, pu, pp, NULL, cb, NULL, NULL, NULL) : E_POINTER; }

int32_t WebSocketClientOpenSessionAsyncWithHostAndKeepAlive(uint32_t port, wstr url, wstr host, int ssl,
                                                            int verify, int ka, wstr pip, uint32_t pport,
                                                            wstr pu, wstr pp, connect_cb cb)
{ return cb ? start(port, url, host, ssl, verify, ka, pip, pport, pu, pp, NULL, cb, NULL, NULL, NULL) : E_POINTER; }

int32_t WebSocketClientOpenSessionAsyncEx(uint32_t port, wstr url, int ssl, int verify, wstr pip, uint32_t pport,
                                          wstr pu, wstr pp, connect_cb cb, wstr origin, wstr proto, wstr hdr)
{ return cb ? start(port, url, NULL, ssl, verify, 0, pip, pport, pu, pp, NULL, cb, origin, proto, hdr) : E_POINTER; }

int32_t WebSocketClientOpenSessionAsyncExWithHost(uint32_t port, wstr url, wstr host, int ssl, int verify,
                                                  wstr pip, uint32_t pport, wstr pu, wstr pp, connect_cb cb,
                                                  wstr origin, wstr proto, wstr hdr)
{ return cb ? start(port, url, host, ssl, verify, 0, pip, pport, pu, pp, NULL, cb, origin, proto, hdr) : E_POINTER; }

int32_t WebSocketClientOpenSessionAsyncExWithHostAndKeepAlive(uint32_t port, wstr url, wstr host, int ssl,
                                                              int verify, int ka, wstr pip, uint32_t pport,
                                                              wstr pu, wstr pp, connect_cb cb, wstr origin,
                                                              wstr proto, wstr hdr)
{ return cb ? start(port, url, host, ssl, verify, ka, pip, pport, pu, pp, NULL, cb, origin, proto, hdr) : E_POINTER; }

/* Takes the next whole message. With no buffer, or one smaller than the message, it returns
 * E_READ_SIZE and reports the size (an empty message is consumed by that answer); with room it
 * copies, consumes and returns the length; with nothing queued it returns 0. After the session
 * is lost it returns E_RECV. */
int32_t WebSocketClientRead(uint32_t h, void *buf, uint32_t max, uint32_t *plen, uint32_t *pop, int blocking)
{
    if (!plen || !pop)
        return E_POINTER;
    S *s = get(h, 0);
    if (!s)
        return E_HANDLE;
    pthread_mutex_lock(&s->mu);
    while (blocking && !s->mq && !s->stop)
        pthread_cond_wait(&s->cv, &s->mu);
    Msg *m = s->mq;
    int32_t r = 0;
    *plen = *pop = 0;
    if (m) {
        *plen = m->len;
        *pop = m->op;
        r = m->err ? m->err : (!buf || max < m->len) ? E_READ_SIZE : (int32_t)m->len;
        if (!m->err && (m->len == 0 || r > 0)) {
            if (buf)
                memcpy(buf, m->data, m->len);
            if (!(s->mq = m->next))
                s->mq_tail = &s->mq;
            free(m);
        }
    }
    pthread_mutex_unlock(&s->mu);
    put(s);
    return r;
}

int32_t WebSocketClientReadAsync(uint32_t h, receive_cb cb)
{
    if (!cb)
        return E_POINTER;
    S *s = get(h, 0);
    if (!s)
        return E_HANDLE;
    int32_t r = OK;
    pthread_mutex_lock(&s->mu);
    if (s->rcb)
        r = E_READ_CB_SET;
    else if (s->stop)
        r = E_CLOSING;
    else {
        s->rcb = cb;
        s->has_dispatcher = spawn(s, &s->dispatcher, dispatcher);
        if (!s->has_dispatcher) {
            s->rcb = NULL;
            r = E_MEMORY;
        }
    }
    pthread_mutex_unlock(&s->mu);
    put(s);
    return r;
}

int32_t WebSocketClientWriteSegment(uint32_t h, const void *d, uint32_t n, uint32_t op, int32_t seg)
{
    int32_t r = check_write(d, n, op, seg);
    S *s = r ? NULL : get(h, 0);
    if (r || !s)
        return r ? r : E_HANDLE;
    r = write_segment(s, d, n, op, seg);
    put(s);
    return r;
}

/* Copies the data and queues it for the session's writer thread, which calls cb when sent. */
int32_t WebSocketClientWriteAsyncSegment(uint32_t h, const void *d, uint32_t n, uint32_t op, send_cb cb, int32_t seg)
{
    int32_t r = cb ? check_write(d, n, op, seg) : E_POINTER;
    S *s = r ? NULL : get(h, 0);
    if (r || !s)
        return r ? r : E_HANDLE;
    Job *j = malloc(sizeof *j + n);
    if (!j) {
        put(s);
        return E_MEMORY;
    }
    *j = (Job){ NULL, cb, op, seg, n };
    if (n)
        memcpy(j->data, d, n);
    pthread_mutex_lock(&s->mu);
    if (s->stop)
        r = E_CLOSING;
    else if (!s->has_writer && !(s->has_writer = spawn(s, &s->writer, writer)))
        r = E_MEMORY;
    if (r)
        free(j);
    else {
        *s->jq_tail = j;
        s->jq_tail = &j->next;
        pthread_cond_broadcast(&s->cv);
    }
    pthread_mutex_unlock(&s->mu);
    put(s);
    return r;
}

/* Lets queued writes go out, sends a close frame with the reason, waits a little for the
 * server's close, then tears the session down. Unknown handles (also 0xFFFFFFFF) give E_HANDLE. */
int32_t WebSocketClientCloseSession(uint32_t h, uint32_t reason)
{
    S *s = get(h, 1);
    if (!s)
        return E_HANDLE;
    pthread_mutex_lock(&s->mu);
    s->stop = 1;
    pthread_cond_broadcast(&s->cv);
    pthread_mutex_unlock(&s->mu);
    if (s->has_writer)
        finish(s->writer);
    pthread_mutex_lock(&s->wmu);
    if (!s->close_sent) {
        unsigned char b[2] = { reason >> 8, reason };
        frame_locked(s, 0x88, b, 2);
        s->close_sent = 1;
    }
    pthread_mutex_unlock(&s->wmu);
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    t.tv_sec += 2;
    pthread_mutex_lock(&s->mu);
    while (!s->dead && pthread_cond_timedwait(&s->cv, &s->mu, &t) == 0)
        ;
    pthread_mutex_unlock(&s->mu);
    shutdown(s->fd, SHUT_RDWR);
    finish(s->reader);
    if (s->has_dispatcher)
        finish(s->dispatcher);
    put(s);
    return OK;
}
