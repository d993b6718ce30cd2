/* Native test plug-in: the three exports that NativePlugin binds. It answers GetPluginInfo with
   its input and the number of packs it has received, and calls back with its first pack. */
#include <stdio.h>

typedef int (*PluginCallbackCPP)(void *hOwner, void *hInPack, void *hOutPack);

static void *s_hWnd = 0;
static PluginCallbackCPP s_funCallback = 0;
static int s_iPackCount = 0;

int GetPluginInfo(const char *sType, char *sInfo)
{
    sprintf(sInfo, "native %s %d", sType, s_iPackCount);
    return 1;
}

int ProcessData(void *hInPack, void *hOutPack)
{
    if (s_iPackCount++ == 0 && s_funCallback) s_funCallback(s_hWnd, hInPack, hOutPack);
    return 1;
}

void RegisterCallback(void *hWnd, PluginCallbackCPP funCallback)
{
    s_hWnd = hWnd;
    s_funCallback = funCallback;
}
