/* Stand-in for the host's native Utilities library: the zip and unzip calls behind CrestronZIP,
 * over libzip. Paths arrive as NUL-terminated UTF-16 (LPWStr) strings; results are
 * CrestronZIP.ResultCode values. CrestronZIP passes no password. */
#define _GNU_SOURCE
#include <zip.h>
#include <dirent.h>
#include <limits.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include "utf16.h"

enum { ZR_OK = 0, ZR_NOFILE = 0x200, ZR_WRITE = 0x400, ZR_CORRUPT = 0x700, ZR_READ = 0x800,
       ZR_ARGS = 0x10000, ZR_FAILED = 0x40000 };

/* Adds everything below the folder dir, named rel + its path from dir. */
static unsigned add_folder(zip_t *za, const char *dir, const char *rel)
{
    DIR *d = opendir(dir);
    struct dirent *e;
    unsigned res = d ? ZR_OK : ZR_FAILED;
    while (res == ZR_OK && (e = readdir(d))) {
        char path[PATH_MAX], name[PATH_MAX];
        struct stat st;
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, ".."))
            continue;
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        if (stat(path, &st)) {
            res = ZR_READ;
            break;
        }
        snprintf(name, sizeof name, "%s%s%s", rel, e->d_name, S_ISDIR(st.st_mode) ? "/" : "");
        if (S_ISDIR(st.st_mode)) {
            res = zip_dir_add(za, name, ZIP_FL_ENC_UTF_8) < 0 ? ZR_WRITE : add_folder(za, path, name);
        } else {
            zip_source_t *src = zip_source_file(za, path, 0, -1);
            if (!src || zip_file_add(za, name, src, ZIP_FL_ENC_UTF_8) < 0) {
                zip_source_free(src);
                res = ZR_READ;
            }
        }
    }
    if (d)
        closedir(d);
    return res;
}

/* Zips the folder srcPath, with names relative to it, into a new archive zipFilePath. */
unsigned ZipTo(const uint16_t *zipFilePath, const uint16_t *srcPath, const uint16_t *password)
{
    char *zip = utf8(zipFilePath), *src = utf8(srcPath);
    unsigned res = ZR_ARGS;
    int err;
    zip_t *za = NULL;
    if (zip && *zip && src && *src)
        res = (za = zip_open(zip, ZIP_CREATE | ZIP_TRUNCATE, &err)) ? add_folder(za, src, "") : ZR_WRITE;
    if (za && res == ZR_OK && zip_close(za)) {
        /* the files are read while the archive is written */
        err = zip_error_code_zip(zip_get_error(za));
        res = err == ZIP_ER_OPEN || err == ZIP_ER_READ ? ZR_READ : ZR_WRITE;
    }
    if (za && res != ZR_OK)
        zip_discard(za);
    free(zip);
    free(src);
    return res;
}

/* Writes entry i of the archive to the file path. */
static unsigned write_entry(zip_t *za, zip_int64_t i, const char *path)
{
    zip_file_t *zf = zip_fopen_index(za, i, 0);
    if (!zf)
        return ZR_CORRUPT;
    FILE *out = fopen(path, "wb");
    unsigned res = out ? ZR_OK : ZR_WRITE;
    char buf[65536];
    zip_int64_t got = 0;
    while (res == ZR_OK && (got = zip_fread(zf, buf, sizeof buf)) > 0)
        if (fwrite(buf, 1, got, out) != (size_t)got)
            res = ZR_WRITE;
    if (res == ZR_OK && got < 0)
        res = ZR_CORRUPT;
    if (out && fclose(out) && res == ZR_OK)
        res = ZR_WRITE;
    zip_fclose(zf);
    return res;
}

/* Creates the folder path and the folders above it; 0 when it is there afterwards. */
static int make_folders(char *path)
{
    struct stat st;
    for (char *p = path + 1; *p; p++)
        if (*p == '/') {
            *p = 0;
            mkdir(path, 0777);
            *p = '/';
        }
    return mkdir(path, 0777) && (stat(path, &st) || !S_ISDIR(st.st_mode));
}

/* Unzips the archive zipFilePath into the folder destPath (the current folder when none). */
unsigned UnZipHere(const uint16_t *zipFilePath, const uint16_t *destPath, const uint16_t *password)
{
    char *zip = utf8(zipFilePath), *dest = utf8(destPath);
    unsigned res = ZR_ARGS;
    int err;
    zip_t *za = zip && *zip ? zip_open(zip, ZIP_RDONLY, &err) : NULL;
    if (zip && *zip && !za)
        res = err == ZIP_ER_NOENT || err == ZIP_ER_OPEN ? ZR_NOFILE : err == ZIP_ER_READ ? ZR_READ : ZR_CORRUPT;
    if (za) {
        res = ZR_OK;
        for (zip_int64_t i = 0, n = zip_get_num_entries(za, 0); i < n && res == ZR_OK; i++) {
            char path[PATH_MAX], *cut;
            snprintf(path, sizeof path, "%s/%s", dest && *dest ? dest : ".", zip_get_name(za, i, 0));
            cut = strrchr(path, '/'); /* folder entries end in '/' */
            *cut = 0;
            res = make_folders(path) ? ZR_WRITE : ZR_OK;
            *cut = '/';
            if (res == ZR_OK && cut[1])
                res = write_entry(za, i, path);
        }
        zip_discard(za);
    }
    free(zip);
    free(dest);
    return res;
}
