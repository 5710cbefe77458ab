/* Stand-in for the Windows console entries that the program imports from kernel32.dll
   (AllocConsole, GetConsoleWindow) and user32.dll (ShowWindow), mapped to this library by the
   <dllmap> entries in src/App.config. Here the console is the terminal the program was started
   from, if any: Console.WriteLine already reaches it, and it can't be shown or hidden. */
#include <stdint.h>
#include <unistd.h>

int AllocConsole(void)
{
    return 1;
}

intptr_t GetConsoleWindow(void)
{
    return isatty(STDOUT_FILENO) ? 1 : 0;
}

int ShowWindow(intptr_t window, int command)
{
    return window != 0;
}
