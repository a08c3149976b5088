/* Stands in for MATLAB's libmat: writes real MAT-files (level 5, the format MATLAB's load and
   scipy.io.loadmat read). matPutVariable copies the array as it is at the call, replacing an
   earlier variable of the same name, as libmat does; the file is written out at matClose. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include "mx.h"

#define miINT8 1
#define miUINT16 4
#define miINT32 5
#define miUINT32 6
#define miDOUBLE 9
#define miMATRIX 14

typedef struct Variable_tag {
    char *name;
    unsigned char *bytes; /* the whole miMATRIX element, tag included */
    size_t size;
    struct Variable_tag *next;
} Variable;

typedef struct MATFile_tag {
    FILE *fp;
    Variable *vars;
} MATFile;

typedef struct {
    unsigned char *p;
    size_t len;
} Buffer;

static void put(Buffer *b, const void *src, size_t n)
{
    memcpy(b->p + b->len, src, n);
    b->len += n;
}

static void putTag(Buffer *b, uint32_t type, uint32_t nbytes)
{
    put(b, &type, 4);
    put(b, &nbytes, 4);
}

static void pad8(Buffer *b)
{
    while (b->len % 8 != 0)
        b->p[b->len++] = 0;
}

static size_t padded(size_t n)
{
    return (n + 7) / 8 * 8;
}

static Variable *serialize(const char *name, const mxArray *a)
{
    size_t count = a->m * a->n;
    size_t nameLen = strlen(name);
    size_t dataBytes = a->classId == mxCHAR_CLASS ? count * 2 : count * 8;
    size_t body = 16 + 16 + 8 + padded(nameLen) + 8 + padded(dataBytes);
    uint32_t flags[2] = { (uint32_t)a->classId, 0 };
    int32_t dims[2] = { (int32_t)a->m, (int32_t)a->n };
    Variable *v = (Variable *)calloc(1, sizeof(Variable));
    Buffer b;
    if (v == NULL)
        return NULL;
    v->size = 8 + body;
    v->bytes = (unsigned char *)calloc(v->size, 1);
    v->name = strdup(name);
    if (v->bytes == NULL || v->name == NULL) {
        free(v->bytes);
        free(v->name);
        free(v);
        return NULL;
    }
    b.p = v->bytes;
    b.len = 0;
    putTag(&b, miMATRIX, (uint32_t)body);
    putTag(&b, miUINT32, 8);
    put(&b, flags, 8);
    putTag(&b, miINT32, 8);
    put(&b, dims, 8);
    putTag(&b, miINT8, (uint32_t)nameLen);
    put(&b, name, nameLen);
    pad8(&b);
    if (a->classId == mxCHAR_CLASS) {
        putTag(&b, miUINT16, (uint32_t)dataBytes);
        if (dataBytes > 0)
            put(&b, a->chars, dataBytes);
    } else {
        putTag(&b, miDOUBLE, (uint32_t)dataBytes);
        if (dataBytes > 0)
            put(&b, a->pr, dataBytes);
    }
    pad8(&b);
    return v;
}

static void freeVariable(Variable *v)
{
    free(v->name);
    free(v->bytes);
    free(v);
}

MATFile *matOpen(const char *filename, const char *mode)
{
    MATFile *mf;
    if (filename == NULL || mode == NULL || mode[0] != 'w')
        return NULL; /* the converter only writes */
    mf = (MATFile *)calloc(1, sizeof(MATFile));
    if (mf == NULL)
        return NULL;
    mf->fp = fopen(filename, "wb");
    if (mf->fp == NULL) {
        free(mf);
        return NULL;
    }
    return mf;
}

int matPutVariable(MATFile *mf, const char *name, const mxArray *a)
{
    Variable *v, **at;
    if (mf == NULL || name == NULL || a == NULL)
        return 1;
    v = serialize(name, a);
    if (v == NULL)
        return 1;
    for (at = &mf->vars; *at != NULL; at = &(*at)->next) {
        if (strcmp((*at)->name, name) == 0) {
            v->next = (*at)->next;
            freeVariable(*at);
            *at = v;
            return 0;
        }
    }
    *at = v;
    return 0;
}

int matClose(MATFile *mf)
{
    char text[116];
    unsigned char subsys[8];
    uint16_t version = 0x0100;
    uint16_t endian = ('M' << 8) | 'I';
    int rc = 0;
    Variable *v, *next;
    if (mf == NULL)
        return 1;
    memset(text, ' ', sizeof(text));
    memcpy(text, "MATLAB 5.0 MAT-file", 19);
    memset(subsys, 0, sizeof(subsys));
    if (fwrite(text, 1, sizeof(text), mf->fp) != sizeof(text) ||
        fwrite(subsys, 1, sizeof(subsys), mf->fp) != sizeof(subsys) ||
        fwrite(&version, 2, 1, mf->fp) != 1 || fwrite(&endian, 2, 1, mf->fp) != 1)
        rc = 1;
    for (v = mf->vars; v != NULL; v = next) {
        next = v->next;
        if (fwrite(v->bytes, 1, v->size, mf->fp) != v->size)
            rc = 1;
        freeVariable(v);
    }
    if (fclose(mf->fp) != 0)
        rc = 1;
    free(mf);
    return rc;
}
