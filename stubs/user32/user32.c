/* Stand-in for Windows' user32.dll under Mono: the one call Program.Main makes, with no foreground window. */
void *GetForegroundWindow(void) { return 0; }
