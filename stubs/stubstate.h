/* Shared by the native stand-ins: the path of a file in the stand-in state folder, named by
 * STUB_STATE (default $HOME/.stub-state), where they keep what Windows would. */
#include <stdio.h>
#include <stdlib.h>

static const char *state_file(char *out, size_t size, const char *name)
{
    const char *state = getenv("STUB_STATE");
    if (state && *state)
        snprintf(out, size, "%s/%s", state, name);
    else
        snprintf(out, size, "%s/.stub-state/%s", getenv("HOME"), name);
    return out;
}
