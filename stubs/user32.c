/*
 * Stand-in for user32.dll, which is Windows itself: monitor power and the session lock belong to
 * the host and the monitor, so nothing here acts on them. Built into libuser32.so beside
 * GreenScreen.exe, where Mono looks for the [DllImport("user32.dll")] calls of Standby.Container.
 * Each call but DestroyIcon writes one line naming itself and its arguments to standard error, or
 * appends it to the file named by the environment variable USER32_LOG when that is set.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>

static void logCall(const char *format, ...)
{
	const char *path = getenv("USER32_LOG");
	FILE *out = path ? fopen(path, "a") : NULL;
	va_list args;

	va_start(args, format);
	vfprintf(out ? out : stderr, format, args);
	va_end(args);
	fputc('\n', out ? out : stderr);
	if (out)
		fclose(out);
}

unsigned int SendMessageA(void *hWnd, unsigned int wMsg, unsigned int wParam, unsigned int lParam)
{
	logCall("SendMessage(0x%lX, 0x%X, 0x%X, %u)", (unsigned long)hWnd, wMsg, wParam, lParam);
	return 0;
}

int LockWorkStation(void)
{
	logCall("LockWorkstation()");
	return 1;
}

int OpenInputDesktop(int dwFlags, int Inherit, int AccessFlags)
{
	logCall("OpenInputDesktop(%d, %d, %d)", dwFlags, Inherit, AccessFlags);
	return 1;
}

int CloseDesktop(int hDesktop)
{
	logCall("CloseDesktop(%d)", hDesktop);
	return 1;
}

/* Under Mono the handle comes from Mono's own System.Drawing, not from a host window system, so
 * there is nothing here to free and nothing is logged. */
int DestroyIcon(void *hIcon)
{
	return 1;
}
