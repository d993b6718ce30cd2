/*
 * Stand-in for the three kernel32.dll functions that NativePlugin imports, for Mono on
 * Linux only (not Windows' kernel32): LoadLibrary hands on to dlopen, GetProcAddress to
 * dlsym and FreeLibrary to dlclose. Built into the program's output as libkernel32.so.
 */
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

/* 载入动态连接库: paths come with backslashes, which Windows takes as well as slashes */
void *LoadLibrary(const char *sPath)
{
    char *sUnix = strdup(sPath);
    for (char *p = sUnix; *p; ++p)
    {
        if (*p == '\\') *p = '/';
    }
    void *hLib = dlopen(sUnix, RTLD_NOW);
    free(sUnix);
    return hLib;
}

/* 取动态连接库函数地址 */
void *GetProcAddress(void *hLib, const char *sFuncName)
{
    return dlsym(hLib, sFuncName);
}

/* 释放动态连接库: non-zero on success */
int FreeLibrary(void *hLib)
{
    return dlclose(hLib) == 0;
}
