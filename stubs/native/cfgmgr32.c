/*
 * Stand-in for CMP_WaitNoPendingInstallEvents of Windows' cfgmgr32.dll, loaded by Mono as
 * libcfgmgr32.so. There is no Plug and Play install queue here, so nothing is ever pending and
 * the call answers WAIT_OBJECT_0 at once.
 */
unsigned int CMP_WaitNoPendingInstallEvents(unsigned int timeout)
{
    (void)timeout;
    return 0;
}
