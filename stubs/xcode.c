/* Stand-in for Xcode's natives, which the editor exports to "__Internal": Xcode is a host program and
   is not rebuilt. It says what it would do. Xcode counts as installed unless NO_XCODE is set. */
#include <stdio.h>
#include <stdlib.h>

int CheckXCodeInstalled(void)
{
    return getenv("NO_XCODE") == NULL;
}

void TerminateXCode(void)
{
    fprintf(stderr, "Xcode: terminated\n");
}

void LaunchXCode(void)
{
    fprintf(stderr, "Xcode: launched\n");
}
