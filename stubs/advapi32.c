/* Stand-in for Windows' advapi32.dll, built into libadvapi32.so beside the exe. There is no
   service manager to report to here: SetServiceStatus succeeds and does nothing else. */
int SetServiceStatus(void *handle, void *serviceStatus)
{
    return 1;
}
