/* Stand-in for Windows' kernel32.dll: LoadLibrary and GetProcAddress as dlopen and dlsym. */
#include <dlfcn.h>

void *LoadLibrary(const char *name) { return dlopen(name, RTLD_NOW); }
void *GetProcAddress(void *module, const char *name) { return module ? dlsym(module, name) : 0; }
