/* Stand-in for inshper.dll, the native installer of the tvthper system driver.
   The driver drives a device this machine lacks, so there is nothing to install
   or remove: both calls return at once. IA.csproj builds it into libinshper.so. */
void InstallSysDriver(void)
{
}

void RemoveSysDriver(void)
{
}
