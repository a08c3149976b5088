/* Stand-in for the Windows user32.dll calls the project makes (built as libuser32.so, which Mono
 * finds for DllImport("user32.dll") in the calling assembly's folder). Mono's WinForms has no
 * Win32 menus or message queue behind its handles, so these calls do nothing here and report so. */
#include <stdint.h>

/* No system menu here: a null menu handle. */
int GetSystemMenu(int hwnd, int bRevert)
{
    (void)hwnd; (void)bRevert;
    return 0;
}

/* Nothing is appended: FALSE. */
int AppendMenu(int hMenu, int uFlags, int uIDNewItem, const char *lpNewItem)
{
    (void)hMenu; (void)uFlags; (void)uIDNewItem; (void)lpNewItem;
    return 0;
}

/* The message is not delivered; the result is 0. */
intptr_t SendMessage(void *hWnd, unsigned int Msg, intptr_t wParam, intptr_t lParam)
{
    (void)hWnd; (void)Msg; (void)wParam; (void)lParam;
    return 0;
}
