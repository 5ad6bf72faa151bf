/* Stand-in for the Windows kernel32.dll: the functions the program reaches. Built as
   libkernel32.so beside the exes. */
#include <stddef.h>
#include <unistd.h>

/* There is no console window to hide. */
void *GetConsoleWindow(void) { return NULL; }

/* Waits the milliseconds. */
void Sleep(unsigned int ms) { usleep(ms * 1000u); }
