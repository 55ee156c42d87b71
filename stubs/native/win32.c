/* Stand-in for kernel32.dll (the *PrivateProfile* INI functions with Windows semantics,
   QueryPerformanceCounter/Frequency) and version.dll (GetFileVersionInfoSize, GetFileVersionInfo:
   the RT_VERSION resource of a PE file). */
#include "stub.h"
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

typedef struct { char **l; int n; } lines;

static void ini_file(char *out, size_t n, const char *file)
{
	st_path(out, n, getenv("windir"), file); /* a bare name is looked for in the Windows folder */
}

static void load(const char *file, lines *L)
{
	char path[4096], *line = NULL;
	size_t cap = 0;
	ini_file(path, sizeof path, file);
	L->l = NULL, L->n = 0;
	FILE *f = fopen(path, "r");
	if (!f) return;
	while (getline(&line, &cap, f) >= 0) {
		line[strcspn(line, "\r\n")] = 0;
		L->l = realloc(L->l, sizeof(char *) * (L->n + 1));
		L->l[L->n++] = strdup(line);
	}
	free(line);
	fclose(f);
}

static int save(const char *file, lines *L)
{
	char path[4096];
	ini_file(path, sizeof path, file);
	FILE *f = fopen(path, "w");
	if (!f) return 0;
	for (int i = 0; i < L->n; i++) fprintf(f, "%s\r\n", L->l[i]);
	return fclose(f) == 0;
}

static void freel(lines *L)
{
	for (int i = 0; i < L->n; i++) free(L->l[i]);
	free(L->l);
}

static void ins(lines *L, int at, const char *s)
{
	L->l = realloc(L->l, sizeof(char *) * (L->n + 1));
	memmove(L->l + at + 1, L->l + at, sizeof(char *) * (L->n - at));
	L->l[at] = strdup(s);
	L->n++;
}

static void del(lines *L, int from, int to)
{
	for (int i = from; i < to; i++) free(L->l[i]);
	memmove(L->l + from, L->l + to, sizeof(char *) * (L->n - to));
	L->n -= to - from;
}

/* trimmed copy of s[0..len) */
static void trimcpy(char *out, size_t n, const char *s, size_t len)
{
	while (len && isspace((unsigned char)*s)) s++, len--;
	while (len && isspace((unsigned char)s[len - 1])) len--;
	snprintf(out, n, "%.*s", (int)len, s);
}

/* name of the section a line opens, or NULL */
static const char *sect_of(const char *line, char *name, size_t n)
{
	while (isspace((unsigned char)*line)) line++;
	const char *e = strchr(line, ']');
	if (*line != '[' || !e) return NULL;
	trimcpy(name, n, line + 1, e - line - 1);
	return name;
}

/* key of a key=value line, or NULL */
static const char *key_of(const char *line, char *key, size_t n)
{
	const char *eq = strchr(line, '=');
	char tmp[2];
	if (!eq || sect_of(line, tmp, sizeof tmp)) return NULL;
	trimcpy(key, n, line, eq - line);
	return key[0] && key[0] != ';' ? key : NULL;
}

static int find_sect(lines *L, const char *sect)
{
	char name[1024];
	for (int i = 0; i < L->n; i++)
		if (sect_of(L->l[i], name, sizeof name) && !strcasecmp(name, sect)) return i;
	return -1;
}

static int sect_end(lines *L, int h)
{
	char name[1024];
	int i = h + 1;
	while (i < L->n && !sect_of(L->l[i], name, sizeof name)) i++;
	return i;
}

static int find_key(lines *L, int h, const char *key)
{
	char k[1024];
	for (int i = h + 1, e = sect_end(L, h); i < e; i++)
		if (key_of(L->l[i], k, sizeof k) && !strcasecmp(k, key)) return i;
	return -1;
}

/* value of sect/key (quotes taken off), or NULL */
static const char *value(lines *L, const char *sect, const char *key, char *out, size_t n)
{
	int h = find_sect(L, sect), i = h < 0 ? -1 : find_key(L, h, key);
	if (i < 0) return NULL;
	trimcpy(out, n, strchr(L->l[i], '=') + 1, strlen(strchr(L->l[i], '=') + 1));
	size_t len = strlen(out);
	if (len >= 2 && (out[0] == '"' || out[0] == '\'') && out[len - 1] == out[0])
		memmove(out, out + 1, len - 2), out[len - 2] = 0;
	return out;
}

/* a list of 0-ended names and a closing 0; one too long for buf is cut, ends in two 0s and
   returns size - 2 */
static uint32_t put_list(char *buf, uint32_t size, const char *list, size_t len)
{
	if (size < 2) { if (size) buf[0] = 0; return 0; }
	if (len + 1 <= size) {
		memcpy(buf, list, len);
		buf[len] = 0;
		return len;
	}
	memcpy(buf, list, size - 2);
	buf[size - 2] = buf[size - 1] = 0;
	return size - 2;
}

uint32_t GetPrivateProfileString(const char *sect, const char *key, const char *def, char *buf, uint32_t size, const char *file)
{
	LOCKED;
	lines L;
	char v[32768], name[1024];
	uint32_t r;
	if (!buf || !size) return 0;
	load(file, &L);
	if (!sect || !key) {
		size_t len = 0;
		int h = sect ? find_sect(&L, sect) : -1, e = !sect ? L.n : h < 0 ? 0 : sect_end(&L, h);
		for (int i = h + 1; i < e; i++) {
			const char *s = sect ? key_of(L.l[i], name, sizeof name) : sect_of(L.l[i], name, sizeof name);
			if (s && len + strlen(s) + 1 < sizeof v) strcpy(v + len, s), len += strlen(s) + 1;
		}
		r = put_list(buf, size, v, len);
	} else {
		if (!value(&L, sect, key, v, sizeof v)) trimcpy(v, sizeof v, def ? def : "", def ? strlen(def) : 0);
		r = strlen(v) < size ? strlen(v) : size - 1;
		memcpy(buf, v, r);
		buf[r] = 0;
	}
	freel(&L);
	return r;
}

uint32_t GetPrivateProfileSectionNames(char *buf, uint32_t size, const char *file)
{
	return GetPrivateProfileString(NULL, NULL, NULL, buf, size, file);
}

int32_t GetPrivateProfileInt(const char *sect, const char *key, int32_t def, const char *file)
{
	LOCKED;
	lines L;
	char v[1024];
	load(file, &L);
	int32_t r = value(&L, sect, key, v, sizeof v) ? (int32_t)strtol(v, NULL, 10) : def;
	freel(&L);
	return r;
}

/* NULL key: the section goes; NULL value: the key goes; else the key is set, section and file
   made as needed */
int32_t WritePrivateProfileString(const char *sect, const char *key, const char *val, const char *file)
{
	LOCKED;
	lines L;
	char line[65536];
	if (!sect) return 0;
	load(file, &L);
	int h = find_sect(&L, sect), i = h >= 0 && key ? find_key(&L, h, key) : -1;
	snprintf(line, sizeof line, "%s=%s", key ? key : "", val ? val : "");
	if (!key) { if (h >= 0) del(&L, h, sect_end(&L, h)); }
	else if (!val) { if (i >= 0) del(&L, i, i + 1); }
	else if (i >= 0) {
		char k[1024];
		snprintf(line, sizeof line, "%s=%s", key_of(L.l[i], k, sizeof k), val);
		free(L.l[i]);
		L.l[i] = strdup(line);
	}
	else if (h >= 0) {
		int at = sect_end(&L, h);
		while (at > h + 1 && !L.l[at - 1][strspn(L.l[at - 1], " \t")]) at--;
		ins(&L, at, line);
	} else {
		char head[1024];
		snprintf(head, sizeof head, "[%s]", sect);
		ins(&L, L.n, head);
		ins(&L, L.n, line);
	}
	int r = save(file, &L);
	freel(&L);
	return r;
}

/* replaces the body of a section by the 0-separated key=value list, NULL removes the section */
int32_t WritePrivateProfileSection(const char *sect, const char *list, const char *file)
{
	LOCKED;
	lines L;
	if (!sect) return 0;
	load(file, &L);
	int h = find_sect(&L, sect);
	if (h >= 0) del(&L, list ? h + 1 : h, sect_end(&L, h));
	if (list) {
		char head[1024];
		snprintf(head, sizeof head, "[%s]", sect);
		if (h < 0) ins(&L, h = L.n, head);
		for (int at = h + 1; *list; list += strlen(list) + 1) ins(&L, at++, list);
	}
	int r = save(file, &L);
	freel(&L);
	return r;
}

int32_t QueryPerformanceCounter(int64_t *count)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	*count = (int64_t)t.tv_sec * 1000000000 + t.tv_nsec;
	return 1;
}

int32_t QueryPerformanceFrequency(int64_t *freq)
{
	*freq = 1000000000;
	return 1;
}

/* the VS_VERSIONINFO block of a PE file: resource type 16, its first name and language */
static uint8_t *ver_block(const char *file, uint32_t *len)
{
	char path[4096];
	st_path(path, sizeof path, NULL, file);
	FILE *f = fopen(path, "rb");
	if (!f) return NULL;
	fseek(f, 0, SEEK_END);
	long sz = ftell(f);
	uint8_t *d = malloc(sz > 0 ? sz : 1), *res = NULL;
	fseek(f, 0, SEEK_SET);
	sz = (long)fread(d, 1, sz, f);
	fclose(f);
#define U16(o) ((o) + 2 <= (uint64_t)sz ? (uint32_t)(d[o] | d[(o) + 1] << 8) : 0u)
#define U32(o) ((o) + 4 <= (uint64_t)sz ? (U16(o) | U16((o) + 2) << 16) : 0u)
	uint32_t pe = U32(0x3C), nsec = U16(pe + 6), opt = pe + 24, secs = opt + U16(pe + 20);
	if (U32(pe) != 0x4550) goto out;
	uint32_t dirs = opt + (U16(opt) == 0x20b ? 112 : 96), rva = U32(dirs + 16), root = 0;
	/* file offset of a relative virtual address */
#define OFF(r) ({ uint32_t o_ = 0, r_ = (r); for (uint32_t s = 0; s < nsec; s++) { uint32_t h = secs + 40 * s, va = U32(h + 12), vs = U32(h + 8) > U32(h + 16) ? U32(h + 8) : U32(h + 16); if (r_ >= va && r_ < va + vs) o_ = r_ - va + U32(h + 20); } o_; })
	if (!rva || !(root = OFF(rva))) goto out;
	uint32_t dir = root, ent = 0;
	for (int level = 0; level < 3; level++) {
		uint32_t n = U16(dir + 12) + U16(dir + 14), found = 0;
		for (uint32_t i = 0; i < n && !found; i++)
			if (level || U32(dir + 16 + 8 * i) == 16) found = 1, ent = U32(dir + 20 + 8 * i);
		if (!found || (level < 2) != !!(ent & 0x80000000u)) goto out;
		dir = root + (ent & 0x7FFFFFFFu);
	}
	uint32_t off = OFF(U32(dir)), size = U32(dir + 4);
	if (off && (uint64_t)off + size <= (uint64_t)sz) {
		res = malloc(size);
		memcpy(res, d + off, size);
		*len = size;
	}
out:
	free(d);
	return res;
}

uint32_t GetFileVersionInfoSize(const char *file, int32_t *handle)
{
	uint32_t len = 0;
	if (handle) *handle = 0;
	free(ver_block(file, &len));
	return len;
}

int32_t GetFileVersionInfo(const char *file, int32_t handle, int32_t size, void *buf)
{
	uint32_t len = 0;
	uint8_t *b = ver_block(file, &len);
	(void)handle;
	if (!b || size <= 0) return free(b), 0;
	memcpy(buf, b, len < (uint32_t)size ? len : (uint32_t)size);
	free(b);
	return 1;
}
