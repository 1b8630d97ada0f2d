/* Stand-in for the host's native JSON database service library (JsonDb), over jansson.
 * One JSON document is shared by the programs of this machine. It lives in a file
 * ($JSONDB_PATH, else /tmp/jsondb.json); writers take an flock on <path>.lock and replace the
 * file through a renamed temporary, so readers always see a whole document. Every set is also
 * appended to a change log (<path>.log: a sequence number, then the last sets, one JSON line
 * each with the setter's pid), which a watcher thread in each subscribing program polls to call
 * its subscribers back. Strings in and out are NUL-terminated UTF-8. */
#define _GNU_SOURCE
#include <jansson.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdatomic.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <unistd.h>

/* Result codes, as the library's eJsonDbResult numbers them. */
enum { OK = 0, FAIL = -1, INVALID_KEY = -2, INVALID_JSON = -4, TIMEOUT = -5, NULL_OBJECT = -14, INVALID_CALLBACK = -23, DUPLICATE = -24 };
/* Log levels, as eLoggingLevel numbers them. */
enum { ERROR, WARNING, INFO = 3 };
/* How pick() treats the skeleton: all parts must exist, some may, or which parts a set touches. */
enum { ALL, SOME, TOUCH };
#define LOG_KEEP 64 /* sets kept in the change log */
#define POLL_MS 25  /* how often watchers look at the change log */

typedef void (*callback_t)(const char *json);
struct sub { json_t *key; callback_t cb; }; /* cb NULL: removed, dropped on the watcher's next round */

static pthread_mutex_t mu = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP; /* callbacks may (un)subscribe */
static struct sub *subs;
static size_t nsubs;
static pthread_t watcher;
static int watching;
static atomic_int stop, ignore_own, log_level;
static unsigned long long seen; /* last change-log sequence number the watcher handled */
static __thread int in_callback;
static unsigned timeout_ms = 5000, attempts = 1, delay_s = 1;

static void say(int level, const char *fmt, ...)
{
    if (level > log_level)
        return;
    va_list ap;
    va_start(ap, fmt);
    fputs("JsonDb: ", stderr);
    vfprintf(stderr, fmt, ap);
    fputc('\n', stderr);
    va_end(ap);
}

static char *store_path(char *buf, const char *suffix)
{
    const char *p = getenv("JSONDB_PATH");
    snprintf(buf, PATH_MAX, "%s%s", p && *p ? p : "/tmp/jsondb.json", suffix);
    return buf;
}

/* Takes the writers' lock: opens <path>.lock (retrying as JsonDbReconnectSettings says) and waits
 * up to the timeout for the flock. Gives the locked descriptor or a result code. */
static int lock_store(void)
{
    char path[PATH_MAX];
    store_path(path, ".lock");
    for (unsigned a = 1;; a++) {
        int fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
        if (fd >= 0) {
            for (unsigned ms = 0; flock(fd, LOCK_EX | LOCK_NB); ms += 5) {
                if (ms >= timeout_ms) {
                    say(ERROR, "%s stayed locked for %u ms", path, timeout_ms);
                    close(fd);
                    return TIMEOUT;
                }
                usleep(5000);
            }
            return fd;
        }
        if (a >= attempts) {
            say(ERROR, "cannot open %s: %s", path, strerror(errno));
            return FAIL;
        }
        sleep(delay_s);
    }
}

/* The stored document; {} when there is none yet, NULL when it cannot be read. */
static json_t *load_doc(void)
{
    char path[PATH_MAX];
    json_error_t err;
    FILE *f = fopen(store_path(path, ""), "r");
    if (!f)
        return errno == ENOENT ? json_object() : NULL;
    json_t *doc = json_loadf(f, 0, &err);
    fclose(f);
    if (!json_is_object(doc))
        say(ERROR, "%s is not a JSON object: %s", path, err.text);
    return json_is_object(doc) ? doc : (json_decref(doc), NULL);
}

/* Puts the temporary file tmp in place of path unless writing it failed. */
static int replace(const char *tmp, const char *path, int failed)
{
    if (!failed && !rename(tmp, path))
        return OK;
    say(ERROR, "cannot write %s: %s", path, strerror(errno));
    unlink(tmp);
    return FAIL;
}

/* Reads the change log if its sequence number differs from *seq: sets *seq to it and gives the
 * sets kept in the log, oldest first. NULL when the log is unchanged or absent. */
static json_t *read_log(unsigned long long *seq)
{
    char path[PATH_MAX], *line = NULL;
    size_t cap = 0;
    json_t *list = NULL;
    FILE *f = fopen(store_path(path, ".log"), "r");
    unsigned long long s = 0;
    if (f && getline(&line, &cap, f) > 0 && (s = strtoull(line, NULL, 10)) != *seq) {
        list = json_array();
        while (getline(&line, &cap, f) > 0)
            json_array_append_new(list, json_loads(line, 0, NULL));
    }
    if (f)
        fclose(f);
    free(line);
    *seq = s;
    return list;
}

/* Appends a set made by this program to the change log; the caller holds the writers' lock. */
static int log_change(json_t *set)
{
    char path[PATH_MAX], tmp[PATH_MAX];
    unsigned long long seq = ~0ULL;
    json_t *list = read_log(&seq), *e;
    size_t i;
    if (!list)
        list = json_array();
    json_array_append_new(list, json_pack("{siso}", "pid", (int)getpid(), "set", json_incref(set)));
    while (json_array_size(list) > LOG_KEEP)
        json_array_remove(list, 0);
    FILE *f = fopen(store_path(tmp, ".log.tmp"), "w");
    int failed = !f || fprintf(f, "%llu\n", seq + 1) < 0;
    json_array_foreach(list, i, e)
        failed = failed || json_dumpf(e, f, JSON_COMPACT) || fputc('\n', f) == EOF;
    failed = (f && fclose(f)) || failed;
    json_decref(list);
    return replace(tmp, store_path(path, ".log"), failed);
}

/* Parses a JSON object handed in; NULL, with *res set, when it is none. */
static json_t *parse(const char *text, int *res)
{
    json_t *j = text ? json_loads(text, 0, NULL) : NULL;
    *res = json_is_object(j) ? OK : text ? INVALID_JSON : NULL_OBJECT;
    if (*res == OK)
        return j;
    say(WARNING, "not a JSON object: %s", text ? text : "(null)");
    json_decref(j);
    return NULL;
}

/* Merges src into dst: objects recursively, anything else (an empty object too) replaces. */
static void merge(json_t *dst, json_t *src)
{
    const char *k;
    json_t *v, *d;
    json_object_foreach(src, k, v) {
        if (json_is_object(d = json_object_get(dst, k)) && json_is_object(v) && json_object_size(v))
            merge(d, v);
        else
            json_object_set(dst, k, v);
    }
}

/* Copies the parts of node that the skeleton names, wrapped as in node; a null or empty object in
 * the skeleton takes the whole value there. NULL when nothing (ALL: not everything) is found.
 * TOUCH gives the parts of a set that change what the skeleton names: a value that is not an
 * object, or an empty object, replaces everything below it. */
static json_t *pick(json_t *node, json_t *skel, int mode)
{
    if (!json_is_object(skel) || !json_object_size(skel))
        return json_deep_copy(node);
    if (!json_is_object(node) || (mode == TOUCH && !json_object_size(node)))
        return mode == TOUCH ? json_deep_copy(node) : NULL;
    json_t *out = json_object(), *s, *child, *part;
    const char *k;
    json_object_foreach(skel, k, s) {
        if ((child = json_object_get(node, k)) && (part = pick(child, s, mode)))
            json_object_set_new(out, k, part);
        else if (mode == ALL)
            return json_decref(out), NULL;
    }
    return json_object_size(out) ? out : (json_decref(out), NULL);
}

int JsonDbInitialize(void)
{
    int fd = lock_store();
    if (fd < 0)
        return fd;
    close(fd);
    return OK;
}

/* partial: merge into the document; otherwise the JSON is the whole document.
 * save: store it; otherwise it is only passed on to subscribers. */
int JsonDbSet(const char *json, unsigned partial, unsigned save)
{
    char path[PATH_MAX], tmp[PATH_MAX];
    int res, fd;
    json_t *set = parse(json, &res), *doc = NULL;
    if (!set)
        return res;
    if ((fd = lock_store()) < 0) {
        json_decref(set);
        return fd;
    }
    if (save && !(doc = partial ? load_doc() : json_incref(set)))
        res = FAIL;
    else if (save) {
        if (partial)
            merge(doc, set);
        store_path(tmp, ".tmp");
        res = replace(tmp, store_path(path, ""), json_dump_file(doc, tmp, JSON_INDENT(2)));
        json_decref(doc);
    }
    if (res == OK)
        res = log_change(set);
    say(INFO, "set by %d (%s): %s", (int)getpid(), res == OK ? "done" : "failed", json);
    close(fd);
    json_decref(set);
    return res;
}

/* Gives the parts of the document that the skeleton json names, wrapped from the root; partial:
 * the parts found, otherwise all of them or a not-found result. */
const char *JsonDbGet(const char *json, unsigned partial, unsigned *size, int *result, void ***reply)
{
    json_t *skel = parse(json, result), *doc = skel ? load_doc() : NULL;
    json_t *part = doc ? pick(doc, skel, partial ? SOME : ALL) : NULL;
    char *text = part ? json_dumps(part, JSON_COMPACT) : NULL;
    if (skel)
        *result = text ? OK : doc && !part ? INVALID_KEY : FAIL;
    *size = text ? strlen(text) : 0;
    *reply = (void **)text;
    json_decref(skel);
    json_decref(doc);
    json_decref(part);
    return text;
}

void JsonDbFreeReply(void **reply)
{
    free(reply);
}

/* Calls back each subscriber whose key a set in the list touches. Runs on a thread of its own
 * that ends afterwards: a thread that has called into the managed runtime would hold up its exit.
 * Looks at nsubs anew each time, as a callback may subscribe. */
static void *deliver(void *list)
{
    size_t k;
    json_t *entry;
    in_callback = 1;
    pthread_mutex_lock(&mu);
    json_array_foreach((json_t *)list, k, entry) {
        json_t *set = json_object_get(entry, "set");
        if (ignore_own && json_integer_value(json_object_get(entry, "pid")) == getpid())
            continue;
        for (size_t i = 0; i < nsubs && !stop; i++) {
            json_t *part = subs[i].cb ? pick(set, subs[i].key, TOUCH) : NULL;
            char *text = part ? json_dumps(part, JSON_COMPACT) : NULL;
            if (text)
                subs[i].cb(text);
            free(text);
            json_decref(part);
        }
    }
    pthread_mutex_unlock(&mu);
    return NULL;
}

static void *watch(void *unused)
{
    (void)unused;
    while (!stop) {
        usleep(POLL_MS * 1000);
        unsigned long long before = seen;
        json_t *list = read_log(&seen);
        size_t j = 0;
        pthread_t t;
        pthread_mutex_lock(&mu);
        for (size_t i = 0; i < nsubs; i++)
            if (subs[i].cb)
                subs[j++] = subs[i];
        nsubs = j;
        pthread_mutex_unlock(&mu);
        /* the last seen - before entries are new; all of them if the log started over */
        while (seen - before < json_array_size(list))
            json_array_remove(list, 0);
        if (json_array_size(list) && !pthread_create(&t, NULL, deliver, list))
            pthread_join(t, NULL);
        json_decref(list);
    }
    return NULL;
}

int JsonDbSubscribe(const char *json, callback_t cb)
{
    int res;
    json_t *key = parse(json, &res);
    if (!key)
        return res;
    if (!cb) {
        json_decref(key);
        return INVALID_CALLBACK;
    }
    pthread_mutex_lock(&mu);
    for (size_t i = 0; i < nsubs && res == OK; i++)
        if (subs[i].cb == cb && json_equal(subs[i].key, key))
            res = DUPLICATE;
    if (res == OK && !watching) {
        seen = ~0ULL;
        json_decref(read_log(&seen)); /* only changes from now on */
        stop = 0;
        res = pthread_create(&watcher, NULL, watch, NULL) ? FAIL : OK;
        watching = res == OK;
    }
    if (res == OK) {
        subs = realloc(subs, (nsubs + 1) * sizeof *subs);
        subs[nsubs++] = (struct sub){ key, cb };
        say(INFO, "subscribed to %s", json);
    } else
        json_decref(key);
    pthread_mutex_unlock(&mu);
    return res;
}

/* Removes the subscriptions to json with callback cb; NULL stands for any. */
int JsonDBRemoveCallback(const char *json, callback_t cb)
{
    int res = OK, found = 0;
    json_t *key = json ? parse(json, &res) : NULL;
    if (res != OK)
        return res;
    pthread_mutex_lock(&mu);
    for (size_t i = 0; i < nsubs; i++)
        if (subs[i].cb && (!key || json_equal(subs[i].key, key)) && (!cb || subs[i].cb == cb)) {
            json_decref(subs[i].key);
            subs[i] = (struct sub){ NULL, NULL };
            found = 1;
        }
    pthread_mutex_unlock(&mu);
    json_decref(key);
    return key && !found ? INVALID_KEY : OK;
}

int JsonDBUnsubscribe(const char *json)
{
    return JsonDBRemoveCallback(json, NULL);
}

int JsonDbIgnoreOwnSets(unsigned ignore)
{
    ignore_own = ignore != 0;
    return OK;
}

/* Stops the watcher and drops every subscription. */
void JsonDbShutdown(void)
{
    pthread_mutex_lock(&mu);
    int was = watching;
    watching = 0;
    stop = 1;
    for (size_t i = 0; i < nsubs; i++)
        json_decref(subs[i].key);
    free(subs);
    subs = NULL;
    nsubs = 0;
    pthread_mutex_unlock(&mu);
    if (was && in_callback)
        pthread_detach(watcher); /* the watcher waits for this callback to end */
    else if (was)
        pthread_join(watcher, NULL);
}

int JsonDbSetLogLevel(int level)
{
    log_level = level;
    return OK;
}

/* Sets how long, in ms, to wait for the store; gives the previous value. */
unsigned JsonDbSetTimeout(unsigned timeout)
{
    unsigned old = timeout_ms;
    timeout_ms = timeout;
    return old;
}

/* How many times to try opening the store, and the seconds to wait between tries. */
void JsonDbReconnectSettings(unsigned tries, unsigned delay)
{
    attempts = tries;
    delay_s = delay;
}
