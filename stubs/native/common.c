/* Stand-in for the Windows and engine DLLs: helpers shared by win32.c, qac.c, qph.c and qts.c
   (paths, CSV reference files, normalised and phonetic comparison keys, UTF-16, error texts). */
#include "stub.h"
#include <ctype.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

pthread_mutex_t st_mu = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

void st_copy(char *dst, int n, const char *src)
{
	if (!dst || n <= 0) return;
	snprintf(dst, n, "%s", src ? src : "");
}

/* Windows path to a file name here: '\' becomes '/', a relative name is taken in folder base */
void st_path(char *out, size_t n, const char *base, const char *name)
{
	char tmp[4096];
	snprintf(tmp, sizeof tmp, "%s", name ? name : "");
	for (char *p = tmp; *p; p++) if (*p == '\\') *p = '/';
	if (base && *base && tmp[0] != '/') {
		char b[4096];
		st_path(b, sizeof b, NULL, base);
		snprintf(out, n, "%s/%s", b, tmp);
	} else
		snprintf(out, n, "%s", tmp);
}

/* a file named in an ini file, relative names taken beside the ini file; -1: no ini file */
int st_inipath(char *out, size_t n, const char *ini, const char *sect, const char *key)
{
	char dir[4096], val[4096];
	st_path(dir, sizeof dir, getenv("windir"), ini);
	if (access(dir, R_OK)) return -1;
	char *slash = strrchr(dir, '/');
	if (slash) *slash = 0; else strcpy(dir, ".");
	GetPrivateProfileString(sect, key, "", val, sizeof val, ini);
	st_path(out, n, dir, val);
	return 0;
}

/* ';'-separated rows of ncols fields; empty lines and lines starting with '#' are skipped */
int st_csv(const char *path, int ncols, char ***rows)
{
	FILE *f = fopen(path, "r");
	if (!f) return -1;
	char *line = NULL;
	size_t cap = 0;
	int n = 0;
	*rows = NULL;
	while (getline(&line, &cap, f) >= 0) {
		line[strcspn(line, "\r\n")] = 0;
		if (!line[0] || line[0] == '#') continue;
		*rows = realloc(*rows, sizeof(char *) * ncols * (n + 1));
		char *p = line;
		for (int c = 0; c < ncols; c++) {
			size_t len = strcspn(p, ";");
			(*rows)[n * ncols + c] = strndup(p, len);
			p += len;
			if (*p) p++;
		}
		n++;
	}
	free(line);
	fclose(f);
	return n;
}

void st_freecsv(char **rows, int nrows, int ncols)
{
	for (int i = 0; i < nrows * ncols; i++) free(rows[i]);
	free(rows);
}

/* comparison form: lower case, without blanks */
void st_norm(char *out, size_t n, const char *s)
{
	size_t k = 0;
	for (; s && *s && k + 1 < n; s++)
		if (!isspace((unsigned char)*s)) out[k++] = tolower((unsigned char)*s);
	out[k] = 0;
}

/* a Soundex-like key of every word, not cut to four signs: first letter, then the codes of the
   consonants, repeats joined; vowels, non-ASCII letters and h/w/y carry no code */
void st_phon(char *out, size_t n, const char *s)
{
	static const char code[] = "01230120022455012623010202";
	size_t k = 0;
	char last = 0;
	int inword = 0;
	for (; s && *s && k + 2 < n; s++) {
		unsigned char c = *s;
		if (isalpha(c) || c >= 0x80) {
			char d = c < 0x80 ? code[tolower(c) - 'a'] : '0';
			if (!inword) {
				if (k) out[k++] = '.';
				out[k++] = c < 0x80 ? toupper(c) : '?';
				inword = 1;
			} else if (d != '0' && d != last)
				out[k++] = d;
			if (d == '0' && strchr("hw", tolower(c)) == NULL) last = 0;
			else if (d != '0') last = d;
		} else
			inword = 0, last = 0;
	}
	out[k] = 0;
}

char *st_u8(const uint16_t *w)
{
	size_t len = 0;
	while (w && w[len]) len++;
	char *s = malloc(len * 3 + 1), *p = s;
	for (size_t i = 0; i < len; i++) {
		uint32_t c = w[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < len) c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
		if (c < 0x80) *p++ = c;
		else if (c < 0x800) *p++ = 0xC0 | c >> 6, *p++ = 0x80 | (c & 63);
		else if (c < 0x10000) *p++ = 0xE0 | c >> 12, *p++ = 0x80 | (c >> 6 & 63), *p++ = 0x80 | (c & 63);
		else *p++ = 0xF0 | c >> 18, *p++ = 0x80 | (c >> 12 & 63), *p++ = 0x80 | (c >> 6 & 63), *p++ = 0x80 | (c & 63);
	}
	*p = 0;
	return s;
}

/* UTF-8 to at most max - 1 UTF-16 units and a 0 */
void st_u16(uint16_t *out, int max, const char *s)
{
	int k = 0;
	const unsigned char *p = (const unsigned char *)s;
	while (p && *p && k + 1 < max) {
		uint32_t c = *p++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more) c &= 0x3F >> more;
		for (; more && *p; more--) c = c << 6 | (*p++ & 63);
		if (c >= 0x10000) {
			if (k + 2 >= max) break;
			c -= 0x10000;
			out[k++] = 0xD800 + (c >> 10);
			c = 0xDC00 + (c & 0x3FF);
		}
		out[k++] = c;
	}
	if (max > 0) out[k] = 0;
}

uint32_t st_err(char *dst, uint32_t code, const char *fmt, ...)
{
	va_list ap;
	va_start(ap, fmt);
	vsnprintf(dst, ERRLEN, fmt, ap);
	va_end(ap);
	return code;
}

/* the licence check of every engine login: it always refuses */
uint32_t st_refuse(char *err, const char *engine)
{
	return st_err(err, ERR_ACCESS_DENIED, "%s: the licence was refused (access denied); this engine stand-in grants no login", engine);
}
