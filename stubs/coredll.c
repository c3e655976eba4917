/* Stand-in for the power functions of coredll.dll, the Windows CE system library, that Client
 * imports. There is no device power to manage here: each call reports what lets the caller go on. */

static int powerRequirement;

/* TRUE: the power manager took the notification. */
int PowerPolicyNotify(int message, int data)
{
    return 1;
}

/* A non-zero handle to the requirement. */
void *SetPowerRequirement(const char *device, int state, unsigned int flags, const char *system, unsigned int stateFlags)
{
    return &powerRequirement;
}

/* ERROR_SUCCESS. */
int ReleasePowerRequirement(void *handle)
{
    return 0;
}

void SystemIdleTimerReset(void)
{
}
