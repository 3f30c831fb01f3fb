/*
 * Stand-in for the three user32.dll functions that Form1 imports, on machines without the Windows
 * desktop's hot-key service. Mono loads it as libuser32.so from beside the program. Each call
 * succeeds and nothing is grabbed: whoever drives the program delivers the hot key's WM_HOTKEY
 * message (id 9000) to Form1 itself.
 */
#include <stdint.h>

int RegisterHotKey(intptr_t window, int id, int modifiers, int key) { return 1; }
int UnregisterHotKey(intptr_t window, int id) { return 1; }
int SetForegroundWindow(intptr_t window) { return 1; }
