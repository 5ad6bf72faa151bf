/* Stand-in for the Windows kernel32.dll: the functions the program reaches. Built as
   libkernel32.so beside the exes. */
#include <stddef.h>

/* There is no console window to hide. */
void *GetConsoleWindow(void) { return NULL; }
