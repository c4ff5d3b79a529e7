/* Stand-in for the Windows logon calls of advapi32.dll and kernel32.dll that GarmetroDocAthHelper
   makes, built into libadvapi32.so and libkernel32.so. LogonUserA looks the user up among the local
   accounts and hands back its uid as the token, which Mono's WindowsIdentity(token).Impersonate()
   turns into the effective uid. Domain and password are not checked. */
#include <pwd.h>
#include <stdint.h>

int LogonUserA(const char *user, const char *domain, const char *password, int type, int provider, intptr_t *token)
{
    struct passwd *account = user ? getpwnam(user) : 0;
    if (!account) return 0;
    *token = (intptr_t)account->pw_uid;
    return 1;
}

int DuplicateToken(intptr_t token, int level, intptr_t *duplicate)
{
    *duplicate = token;
    return 1;
}

int RevertToSelf(void) { return 1; }

int CloseHandle(intptr_t handle) { return 1; }
