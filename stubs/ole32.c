/* Stand-in for Windows' COM library (ole32.dll), which Linux lacks: nothing here uses COM. */

int CoInitialize(void *reserved)
{
    return 0;
}

void CoUninitialize(void)
{
}
