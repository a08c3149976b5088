/* Stands in for MATLAB's matrix and MAT-file API (libmx, libmat): the array type the two
   libraries share. Only what the converter's MAT writer calls. */
#ifndef MX_STANDIN_H
#define MX_STANDIN_H

#include <stddef.h>

#define mxCHAR_CLASS 4
#define mxDOUBLE_CLASS 6

typedef struct mxArray_tag {
    int classId;
    size_t m;
    size_t n;
    double *pr;           /* mxDOUBLE_CLASS: m*n doubles, column-major */
    unsigned short *chars; /* mxCHAR_CLASS: m*n UTF-16 units, column-major */
} mxArray;

#endif
