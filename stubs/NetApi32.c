/* Stand-in for Windows' NetApi32.dll: NetUseAdd (level 2) checks a logon against the state file
 * accounts, lines "user password", with an optional third word "locked". */
#include <string.h>
#include <stdint.h>
#include "stubstate.h"

typedef struct
{
    uint16_t *local, *remote, *password;
    uint32_t status, asg_type, refcount, usecount;
    uint16_t *username, *domainname;
} USE_INFO_2;

/* UTF-16 to UTF-8, characters of the basic plane. */
static char *utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    for (; in && *in && n + 4 < size; in++)
    {
        if (*in < 0x80)
            out[n++] = (char)*in;
        else if (*in < 0x800)
        {
            out[n++] = (char)(0xC0 | *in >> 6);
            out[n++] = (char)(0x80 | (*in & 0x3F));
        }
        else
        {
            out[n++] = (char)(0xE0 | *in >> 12);
            out[n++] = (char)(0x80 | (*in >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (*in & 0x3F));
        }
    }
    out[n] = 0;
    return out;
}

unsigned int NetUseAdd(const uint16_t *server, unsigned int level, USE_INFO_2 *info, unsigned int *parm_error)
{
    char path[4096], line[4096], user[1024], password[1024], account[1024], secret[1024], flag[64];
    unsigned int result = 1326; /* ERROR_LOGON_FAILURE */
    utf8(info->username, user, sizeof user);
    utf8(info->password, password, sizeof password);
    *parm_error = 0;
    FILE *in = fopen(state_file(path, sizeof path, "accounts"), "r");
    while (in && fgets(line, sizeof line, in))
    {
        flag[0] = 0;
        if (sscanf(line, "%1023s %1023s %63s", account, secret, flag) >= 2
            && strcmp(account, user) == 0 && strcmp(secret, password) == 0)
        {
            result = strcmp(flag, "locked") == 0 ? 1909 : 0; /* ERROR_ACCOUNT_LOCKED_OUT */
            break;
        }
    }
    if (in)
        fclose(in);
    return result;
}
