/* Stands in for MATLAB's libmx: creates the real double and char arrays that libmat writes,
   and frees them. The sizes are taken as int and the complex flag as a 4-byte BOOL, as the
   converter's delegates pass them. */
#include <stdlib.h>
#include <string.h>
#include "mx.h"

static mxArray *newArray(int classId, size_t m, size_t n)
{
    mxArray *a = (mxArray *)calloc(1, sizeof(mxArray));
    if (a == NULL)
        return NULL;
    a->classId = classId;
    a->m = m;
    a->n = n;
    return a;
}

mxArray *mxCreateDoubleMatrix(int m, int n, int complexFlag)
{
    mxArray *a;
    (void)complexFlag; /* real arrays only: the writer asks for no imaginary part */
    if (m < 0 || n < 0)
        return NULL;
    a = newArray(mxDOUBLE_CLASS, (size_t)m, (size_t)n);
    if (a == NULL)
        return NULL;
    a->pr = (double *)calloc((size_t)m * (size_t)n + 1, sizeof(double));
    if (a->pr == NULL) {
        free(a);
        return NULL;
    }
    return a;
}

mxArray *mxCreateDoubleScalar(double value)
{
    mxArray *a = mxCreateDoubleMatrix(1, 1, 0);
    if (a != NULL)
        a->pr[0] = value;
    return a;
}

/* One row per string, padded with blanks to the longest one, as MATLAB does. */
mxArray *mxCreateCharMatrixFromStrings(int m, const char **str)
{
    size_t rows = m < 0 ? 0 : (size_t)m, cols = 0, i, j;
    mxArray *a;
    for (i = 0; i < rows; i++) {
        size_t len = strlen(str[i]);
        if (len > cols)
            cols = len;
    }
    a = newArray(mxCHAR_CLASS, rows, cols);
    if (a == NULL)
        return NULL;
    a->chars = (unsigned short *)calloc(rows * cols + 1, sizeof(unsigned short));
    if (a->chars == NULL) {
        free(a);
        return NULL;
    }
    for (i = 0; i < rows; i++) {
        size_t len = strlen(str[i]);
        for (j = 0; j < cols; j++)
            a->chars[j * rows + i] = j < len ? (unsigned char)str[i][j] : ' ';
    }
    return a;
}

double *mxGetPr(const mxArray *a)
{
    return a == NULL ? NULL : a->pr;
}

void mxDestroyArray(mxArray *a)
{
    if (a == NULL)
        return;
    free(a->pr);
    free(a->chars);
    free(a);
}
