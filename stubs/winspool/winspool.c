/* Stand-in for winspool.drv (raw printing) on the CUPS host of ../../shared/HOST.md.
 * The wide-character functions the agent imports: the bytes of a document are collected in a
 * temporary file and handed to CUPS unchanged with `lp -d NAME -o raw FILE`.
 * Built by stubs/host.sh into libwinspool.drv.so, which Mono loads for "winspool.drv". */
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

extern char **environ;

typedef struct {
    char name[1024];
    char file[64];
    FILE *data;
} printer_t;

typedef struct {
    const uint16_t *doc_name;
    const uint16_t *output_file;
    const uint16_t *datatype;
} doc_info_1w;

/* UTF-16 from the marshaller to UTF-8 for lp. */
static void to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    for (; in && *in && n + 4 < size; in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = 0xC0 | (c >> 6); out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | (c >> 12); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | (c >> 18); out[n++] = 0x80 | ((c >> 12) & 0x3F); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
}

int OpenPrinterW(const uint16_t *name, printer_t **handle, void *defaults)
{
    (void)defaults;
    printer_t *p = calloc(1, sizeof(printer_t));
    if (!p || !name) { free(p); return 0; }
    to_utf8(name, p->name, sizeof p->name);
    /* An unknown queue fails here, as OpenPrinter does on Windows. */
    char *argv[] = { "lpstat", "-p", p->name, NULL };
    pid_t pid;
    int status = -1;
    posix_spawn_file_actions_t actions;
    posix_spawn_file_actions_init(&actions);
    posix_spawn_file_actions_addopen(&actions, 1, "/dev/null", 1, 0);
    posix_spawn_file_actions_addopen(&actions, 2, "/dev/null", 1, 0);
    if (posix_spawnp(&pid, "lpstat", &actions, NULL, argv, environ) == 0)
        waitpid(pid, &status, 0);
    posix_spawn_file_actions_destroy(&actions);
    if (status != 0) { free(p); return 0; }
    *handle = p;
    return 1;
}

uint32_t StartDocPrinterW(printer_t *p, uint32_t level, doc_info_1w *info)
{
    (void)level; (void)info;
    strcpy(p->file, "/tmp/winspool-XXXXXX");
    int fd = mkstemp(p->file);
    if (fd < 0) return 0;
    p->data = fdopen(fd, "wb");
    return p->data ? (uint32_t)getpid() : 0;
}

int StartPagePrinter(printer_t *p) { return p && p->data != NULL; }
int EndPagePrinter(printer_t *p) { return p && p->data != NULL; }

int WritePrinter(printer_t *p, const void *buf, uint32_t count, uint32_t *written)
{
    if (!p || !p->data) return 0;
    *written = (uint32_t)fwrite(buf, 1, count, p->data);
    return *written == count;
}

int EndDocPrinter(printer_t *p)
{
    if (!p || !p->data) return 0;
    fclose(p->data);
    p->data = NULL;
    char *argv[] = { "lp", "-s", "-d", p->name, "-o", "raw", p->file, NULL };
    pid_t pid;
    int status = -1;
    if (posix_spawnp(&pid, "lp", NULL, NULL, argv, environ) == 0)
        waitpid(pid, &status, 0);
    unlink(p->file);
    return status == 0;
}

int ClosePrinter(printer_t *p)
{
    if (!p) return 0;
    if (p->data) { fclose(p->data); unlink(p->file); }
    free(p);
    return 1;
}
