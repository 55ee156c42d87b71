/* Stand-in for QAC.dll, the address checker engine. Reference addresses come from the
   ';'-separated file (Country;ZIP;City;Street) named by [Database] ReferenceFile in the ini file
   it is initialised with. Every login is refused (licence); plain sessions check addresses. */
#include "stub.h"
#include <stdlib.h>
#include <string.h>

#pragma pack(push, 1)
typedef struct {
	int32_t type;
	uint32_t flags;
	int32_t country_id, region_id, language_id, code_page, house_no, house_start, house_end;
	char country[47], region[47], zip[12], city[52], city_ext[32], short_city[32], old_city[52],
		old_city_ext[32], district[41], street[64], short_street[32], old_street[64], house_ext[41],
		house_ext_start[41], house_ext_end[41];
} QACADDRESS;
#pragma pack(pop)
_Static_assert(sizeof(QACADDRESS) == 666, "QACADDRESS layout");

enum { NOTFOUND = 0, CORRECT = 1, AUTOCORRECTED = 2, MULTIPLERESULTS = 3, NF = 4 };

static char **rows, err[ERRLEN];
static int nrows, inited;
static struct session {
	int used, tolerance, n, *row, *sim;
	QACADDRESS input;
	char err[ERRLEN];
} ss[MAXSESSIONS];

#define SESSION(h) \
	if (h < 1 || h > MAXSESSIONS || !ss[h - 1].used) \
		return st_err(err, ERR_QAC_INVALID_PARAMETERS, "QAC: invalid session handle %d", h); \
	struct session *s __attribute__((unused)) = &ss[h - 1]

static char *field(QACADDRESS *a, int f)
{
	return f == 0 ? a->country : f == 1 ? a->zip : f == 2 ? a->city : a->street;
}

static const size_t fsize[NF] = { 47, 12, 52, 64 };

static void set_row(QACADDRESS *a, int r)
{
	for (int f = 0; f < NF; f++) st_copy(field(a, f), fsize[f], rows[r * NF + f]);
}

/* '*' matches any run */
static int glob(const char *p, const char *s)
{
	if (*p == '*') return glob(p + 1, s) || (*s && glob(p, s + 1));
	return *p ? *p == *s && glob(p + 1, s + 1) : !*s;
}

/* 1: equal, 2: matched by the wildcard pattern, 0: differs */
static int match(QACADDRESS *a, int r, int f, int wild)
{
	char x[256], y[256];
	st_norm(x, sizeof x, field(a, f));
	st_norm(y, sizeof y, rows[r * NF + f]);
	return !strcmp(x, y) ? 1 : wild && (!x[0] || glob(x, y)) ? 2 : 0;
}

/* adds the rows matching every field but the relaxed one; similarity 25 for each equal field */
static void collect(struct session *s, int wild, int relax)
{
	for (int r = 0; r < nrows; r++) {
		int sim = 0, ok = 1, k;
		for (int f = 0; f < NF; f++) {
			int m = match(&s->input, r, f, wild);
			ok &= m || f == relax;
			sim += m == 1 ? 25 : 0;
		}
		for (k = 0; k < s->n && s->row[k] != r; k++) {}
		if (!ok || k < s->n) continue;
		s->row = realloc(s->row, sizeof(int) * (s->n + 1));
		s->sim = realloc(s->sim, sizeof(int) * (s->n + 1));
		s->row[s->n] = r;
		s->sim[s->n++] = sim;
	}
}

uint32_t QACInitialize(const char *ini)
{
	LOCKED;
	char ref[4096], **r;
	if (st_inipath(ref, sizeof ref, ini, "Database", "ReferenceFile"))
		return st_err(err, ERR_FILE_DOES_NOT_EXIST, "QAC: ini file %s not found", ini ? ini : "");
	int n = st_csv(ref, NF, &r);
	if (n < 0) return st_err(err, ERR_FILE_DOES_NOT_EXIST, "QAC: reference file %s not found", ref);
	if (rows) st_freecsv(rows, nrows, NF);
	rows = r, nrows = n, inited = 1;
	for (int i = 0; i < MAXSESSIONS; i++) ss[i].n = 0;
	return 0;
}

uint32_t QACCreateSession(int32_t *h)
{
	LOCKED;
	*h = 0;
	if (!inited) return st_err(err, ERR_NOT_INITIALIZED, "QAC: not initialised");
	for (int i = 0; i < MAXSESSIONS; i++)
		if (!ss[i].used) {
			memset(&ss[i], 0, sizeof ss[i]);
			ss[i].used = 1, ss[i].tolerance = 2;
			*h = i + 1;
			return 0;
		}
	return st_err(err, ERR_RANGE, "QAC: too many sessions");
}

uint32_t QACCreateSessionByLogin(const char *login, char *resp, int32_t size, int32_t *h)
{
	LOCKED;
	(void)login;
	st_copy(resp, size, "");
	*h = 0;
	return st_refuse(err, "QAC");
}

uint32_t QACCloseSession(int32_t h)
{
	LOCKED;
	SESSION(h);
	free(s->row), free(s->sim);
	s->used = 0;
	return 0;
}

uint32_t QACGetToleranceLevel(int32_t h, int32_t *level)
{
	LOCKED;
	SESSION(h);
	*level = s->tolerance;
	return 0;
}

uint32_t QACSetToleranceLevel(int32_t h, int32_t level)
{
	LOCKED;
	SESSION(h);
	if (level < -1 || level > 4) return st_err(s->err, ERR_QAC_INVALID_PARAMETERS, "QAC: invalid tolerance level %d", level);
	s->tolerance = level;
	return 0;
}

/* exact row: CORRECT; else (not at tolerance IDENT) rows equal in all but one field */
uint32_t QACCheckAddress(int32_t h, QACADDRESS *in, QACADDRESS *out, int32_t *status)
{
	LOCKED;
	SESSION(h);
	s->input = *in, s->n = 0;
	collect(s, 0, -1);
	int relaxed = !s->n && s->tolerance != 0;
	for (int f = 0; relaxed && f < NF; f++) collect(s, 0, f);
	*out = *in;
	if (s->n == 1) set_row(out, s->row[0]);
	*status = !s->n ? NOTFOUND : s->n > 1 ? MULTIPLERESULTS : relaxed ? AUTOCORRECTED : CORRECT;
	return 0;
}

/* '*' in a field matches any run, an empty field anything; one row is written back */
uint32_t QACCheckWildcardAddress(int32_t h, QACADDRESS *a, int32_t *count, int32_t *status)
{
	LOCKED;
	SESSION(h);
	s->input = *a, s->n = 0;
	collect(s, 1, -1);
	*count = s->n;
	*status = !s->n ? NOTFOUND : s->n > 1 ? MULTIPLERESULTS : s->sim[0] == 100 ? CORRECT : AUTOCORRECTED;
	if (s->n == 1) set_row(a, s->row[0]);
	return 0;
}

uint32_t QACGetSimilarAddressCount(int32_t h, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = s->n;
	return 0;
}

uint32_t QACGetSimilarAddresses(int32_t h, QACADDRESS *out, int32_t *sims, int32_t start, int32_t max, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = 0;
	if (start < 0 || max < 0) return st_err(s->err, ERR_RANGE, "QAC: invalid range %d, %d", start, max);
	for (int i = start; i < s->n && *count < max; i++, ++*count) {
		out[*count] = s->input;
		set_row(&out[*count], s->row[i]);
		sims[*count] = s->sim[i];
	}
	return 0;
}

void QACGetError(char *buf, int32_t max)
{
	LOCKED;
	st_copy(buf, max, err);
}

void QACGetSessionError(int32_t h, char *buf, int32_t max)
{
	LOCKED;
	st_copy(buf, max, h >= 1 && h <= MAXSESSIONS && ss[h - 1].used ? ss[h - 1].err : err);
}
