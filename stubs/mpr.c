/* Stand-in for Windows' mpr.dll (network connections): WNetAddConnection2 and
 * WNetCancelConnection2 keep each mapped letter as a line "H: \\srv\share" in the state file
 * drives. */
#include <string.h>
#include "stubstate.h"

typedef struct
{
    int scope, type, display_type, usage;
    const char *local_name, *remote_name, *comment, *provider;
} NETRESOURCE;

/* Rewrites drives without the line for local; with remote, adds its new line. Returns whether
 * local had a line. */
static int set_drive(const char *local, const char *remote)
{
    char path[4096], tmp[4100], line[4096];
    size_t len = strlen(local);
    int found = 0;
    state_file(path, sizeof path, "drives");
    snprintf(tmp, sizeof tmp, "%s.new", path);
    FILE *in = fopen(path, "r");
    FILE *out = fopen(tmp, "w");
    if (!out)
        return 0;
    while (in && fgets(line, sizeof line, in))
    {
        if (strncasecmp(line, local, len) == 0 && line[len] == ' ')
            found = 1;
        else
            fputs(line, out);
    }
    if (remote)
        fprintf(out, "%s %s\n", local, remote);
    if (in)
        fclose(in);
    fclose(out);
    rename(tmp, path);
    return found;
}

int WNetAddConnection2(NETRESOURCE *resource, const char *password, const char *user, int flags)
{
    set_drive(resource->local_name, resource->remote_name);
    return 0;
}

int WNetCancelConnection2(const char *local, unsigned int flags, int force)
{
    return set_drive(local, NULL) ? 0 : 2250; /* ERROR_NOT_CONNECTED */
}
