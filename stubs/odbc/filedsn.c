/* Stands in for the Windows driver manager's FILEDSN= support in SQLDriverConnectW.
   unixODBC honours FILEDSN= only in the ANSI SQLDriverConnect, so this library exports just
   SQLDriverConnectW: it narrows the UTF-16 connection string (turning '\' into '/'), calls
   unixODBC's SQLDriverConnect and widens the completed string back. Every other ODBC call
   resolves to unixODBC, which this library links against. */
#include <stddef.h>

typedef short SQLSMALLINT;
typedef unsigned short SQLUSMALLINT;
typedef unsigned short SQLWCHAR;
typedef unsigned char SQLCHAR;
typedef void *SQLHDBC;
typedef void *SQLHWND;
typedef SQLSMALLINT SQLRETURN;

#define SQL_NTS (-3)
#define OUT_SIZE 4096

SQLRETURN SQLDriverConnect(SQLHDBC dbc, SQLHWND wnd, SQLCHAR *in, SQLSMALLINT inLen,
                           SQLCHAR *out, SQLSMALLINT outMax, SQLSMALLINT *outLen,
                           SQLUSMALLINT completion);

SQLRETURN SQLDriverConnectW(SQLHDBC dbc, SQLHWND wnd, SQLWCHAR *in, SQLSMALLINT inLen,
                            SQLWCHAR *out, SQLSMALLINT outMax, SQLSMALLINT *outLen,
                            SQLUSMALLINT completion)
{
    static __thread SQLCHAR narrow[OUT_SIZE], wide[OUT_SIZE];
    SQLSMALLINT got = 0;
    int n = 0, i;

    if (in != NULL)
        for (; (inLen == SQL_NTS ? in[n] != 0 : n < inLen) && n < OUT_SIZE - 1; n++)
            narrow[n] = in[n] == '\\' ? '/' : (in[n] < 256 ? (SQLCHAR)in[n] : '?');
    narrow[n] = 0;

    SQLRETURN rc = SQLDriverConnect(dbc, wnd, narrow, SQL_NTS, wide, OUT_SIZE, &got, completion);

    if (outLen != NULL)
        *outLen = got;
    if (out != NULL && outMax > 0) {
        for (i = 0; i < got && i < outMax - 1 && wide[i] != 0; i++)
            out[i] = wide[i];
        out[i] = 0;
    }
    return rc;
}
