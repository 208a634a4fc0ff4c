/* Stand-in for Windows' secur32.dll: GetUserNameExW knows name format 8, the user principal name,
 * which it gives as the current OS user's name, '@' and the host's name. */
#include <pwd.h>
#include <stdio.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>

unsigned char GetUserNameExW(int format, uint16_t *buffer, int *size)
{
    char name[1024], host[256] = "";
    struct passwd *user = getpwuid(geteuid());
    if (format != 8 || !user)
        return 0;
    gethostname(host, sizeof host - 1);
    int length = snprintf(name, sizeof name, "%s@%s", user->pw_name, host);
    if (length >= *size)
    {
        *size = length + 1;
        return 0;
    }
    for (int i = 0; i <= length; i++)
        buffer[i] = (unsigned char)name[i];
    *size = length;
    return 1;
}
