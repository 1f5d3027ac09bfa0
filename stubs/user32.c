/* Stand-in for the Windows desktop (user32.dll): a desktop with no windows.
   Each function that the program's DllImports name finds no window and sends nothing. */
void *FindWindowEx(void *hParent, void *hAfter, const void *sClass, const void *sTitle) { return 0; }
int GetWindowText(void *hWnd, void *sText, int iMax) { return 0; }
long SendMessage(void *hWnd, unsigned int uMsg, long wParam, const void *lParam) { return 0; }
int PostMessage(void *hWnd, unsigned int uMsg, long wParam, long lParam) { return 0; }
