/*
 * Stand-in for WinINet's InternetGetCookie (wininet.dll), which is not on this machine.
 * Built into libwininet.so beside mixibrowse.exe, where Mono finds it for
 * DllImport("wininet.dll"). The cookie store is the file named by the environment variable
 * WININET_COOKIES: one cookie a line, "host<TAB>name=value".
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* the host part of "http://host[:port]/path" */
static size_t host_of(const char *url, const char **host)
{
	const char *p = strstr(url, "://");
	p = p ? p + 3 : url;
	*host = p;
	return strcspn(p, ":/?#");
}

int InternetGetCookie(const char *url, const char *name, char *data, unsigned int *size)
{
	const char *path = getenv("WININET_COOKIES");
	const char *host;
	size_t hostlen, len = 0;
	char line[1024], cookies[4096] = "";
	FILE *f;

	(void)name; /* every cookie of the URL's host is returned, as WinINet does */
	if (url == NULL || size == NULL || path == NULL || (f = fopen(path, "r")) == NULL)
		return 0;
	hostlen = host_of(url, &host);
	while (fgets(line, sizeof line, f) != NULL) {
		char *tab = strchr(line, '\t');
		line[strcspn(line, "\r\n")] = '\0';
		if (tab == NULL || (size_t)(tab - line) != hostlen || strncmp(line, host, hostlen) != 0)
			continue;
		if (len > 0 && len + 2 < sizeof cookies)
			len += (size_t)snprintf(cookies + len, sizeof cookies - len, "; ");
		if (len < sizeof cookies)
			len += (size_t)snprintf(cookies + len, sizeof cookies - len, "%s", tab + 1);
	}
	fclose(f);
	if (len >= sizeof cookies)
		len = sizeof cookies - 1;
	if (len == 0)
		return 0;
	if (data == NULL || *size < len + 1) {
		*size = (unsigned int)(len + 1);
		return 0;
	}
	memcpy(data, cookies, len + 1);
	*size = (unsigned int)len;
	return 1;
}
