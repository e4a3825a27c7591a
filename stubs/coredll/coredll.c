/*
 * Stand-in for coredll.dll, the Windows CE system library, which does not exist here.
 * It exports GetModuleFileName only, the one function that the library calls
 * (MobileUtils.GetEntryAssembly). It answers with the path of this process's managed
 * entry assembly, written as UTF-16, and returns its length in characters.
 */
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

static int is_file(const char *path)
{
	struct stat st;
	return stat(path, &st) == 0 && S_ISREG(st.st_mode);
}

static int ends_with(const char *s, const char *suffix)
{
	size_t n = strlen(s), m = strlen(suffix);
	return n >= m && strcmp(s + n - m, suffix) == 0;
}

/* The first argument that names an existing .dll or .exe (dotnet exec .../testhost.dll,
 * dotnet Example.dll); else the executable with ".dll" added (an apphost); else the executable. */
static int entry_assembly(char *path)
{
	static char cmdline[65536];
	char exe[PATH_MAX];
	FILE *f = fopen("/proc/self/cmdline", "rb");
	if (f != NULL)
	{
		size_t n = fread(cmdline, 1, sizeof(cmdline) - 1, f), i;
		fclose(f);
		cmdline[n] = '\0';
		for (i = 0; i < n; i += strlen(cmdline + i) + 1)
		{
			const char *arg = cmdline + i;
			if ((ends_with(arg, ".dll") || ends_with(arg, ".exe")) && is_file(arg))
			{
				return realpath(arg, path) != NULL;
			}
		}
	}
	ssize_t len = readlink("/proc/self/exe", exe, sizeof(exe) - 5);
	if (len <= 0)
	{
		return 0;
	}
	exe[len] = '\0';
	strcpy(path, exe);
	strcat(path, ".dll");
	if (!is_file(path))
	{
		strcpy(path, exe);
	}
	return 1;
}

int GetModuleFileName(void *hModule, unsigned short *lpFilename, int nSize)
{
	char path[PATH_MAX + 5];
	const unsigned char *p = (const unsigned char *)path;
	int len = 0;
	(void)hModule;
	if (lpFilename == NULL || nSize <= 0 || !entry_assembly(path))
	{
		return 0;
	}
	/* UTF-8 to UTF-16 */
	while (*p != '\0' && len < nSize)
	{
		unsigned int c = *p++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more > 0)
		{
			c &= 0x3F >> more;
		}
		for (; more > 0 && (*p & 0xC0) == 0x80; more--)
		{
			c = (c << 6) | (*p++ & 0x3F);
		}
		if (c >= 0x10000)
		{
			if (len + 2 > nSize)
			{
				break;
			}
			c -= 0x10000;
			lpFilename[len++] = (unsigned short)(0xD800 | (c >> 10));
			c = 0xDC00 | (c & 0x3FF);
		}
		lpFilename[len++] = (unsigned short)c;
	}
	return len;
}
