/* Stand-in for the Windows user32.dll: the functions the program reaches. Built as
   libuser32.so beside the exes. */

/* No window was visible before the call: returns FALSE, as Windows does then. */
int ShowWindow(void *hwnd, int cmdShow) { return 0; }
