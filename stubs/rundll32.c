/* Stand-in for Windows' rundll32.exe running the GPS driver's entry point glgps_main, which is
 * not on this machine: it prints what it runs, then stays running until it is ended. */
#include <stdio.h>
#include <string.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    if (argc != 5 || strcmp(argv[2], "glgps_main") != 0) {
        fprintf(stderr, "usage: rundll32.exe <dll> glgps_main <config> <job>\n");
        return 2;
    }
    printf("%s glgps_main %s %s\n", argv[1], argv[3], argv[4]);
    fflush(stdout);
    for (;;)
        pause();
}
