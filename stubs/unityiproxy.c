/* Stand-in for unityiproxy, which forwards a port to a device over USB: it checks its two port
   arguments and runs until it is ended, or until the editor that started it ends. */
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/prctl.h>
#include <unistd.h>

static int port(const char *text)
{
    char *end;
    long value = strtol(text, &end, 10);
    return *end == '\0' && value > 0 && value < 65536 ? (int)value : 0;
}

int main(int argc, char **argv)
{
    if (argc != 3 || !port(argv[1]) || !port(argv[2])) {
        fprintf(stderr, "usage: unityiproxy SRCPORT DESTPORT\n");
        return 1;
    }
    prctl(PR_SET_PDEATHSIG, SIGTERM);
    fprintf(stderr, "unityiproxy: forwarding %s to %s\n", argv[1], argv[2]);
    for (;;)
        pause();
}
