/* Stand-in for Windows' dnsapi.dll: each flush of the resolver cache appends the name flushed,
 * or '*' for the whole cache, as a line to the state file dns-flushed. */
#include "stubstate.h"

static int flushed(const char *name)
{
    char path[4096];
    FILE *out = fopen(state_file(path, sizeof path, "dns-flushed"), "a");
    if (!out)
        return 0;
    fprintf(out, "%s\n", name);
    fclose(out);
    return 1;
}

unsigned int DnsFlushResolverCache(void)
{
    return flushed("*");
}

int DnsFlushResolverCacheEntry_A(const char *name)
{
    return flushed(name);
}
