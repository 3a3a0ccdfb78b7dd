/* Stand-in for the three kernel32 functions that GlgpsRunDll declares, built as libkernel32.so
 * for Mono's DllImport "kernel32". A handle is a Linux pidfd of the process. */
#define _GNU_SOURCE
#include <signal.h>
#include <sys/syscall.h>
#include <unistd.h>

int OpenProcess(int access, int inherit, int pid)
{
    int fd = pid > 0 ? (int)syscall(SYS_pidfd_open, pid, 0) : -1;
    return fd < 0 ? 0 : fd;
}

int TerminateProcess(int process, int exitCode)
{
    return syscall(SYS_pidfd_send_signal, process, SIGKILL, NULL, 0) == 0;
}

void CloseHandle(int handle)
{
    close(handle);
}
