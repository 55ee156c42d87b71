/* Stand-in for QAC.dll, the address checker engine. Reference addresses come from the
   ';'-separated file (Country;ZIP;City;Street[;Company]) named by [Database] ReferenceFile in the ini
   file it is initialised with. Every login is refused (licence); plain sessions check addresses,
   cursors read the rows matching a filter. */
#include "stub.h"
#include <stdio.h>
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

#pragma pack(push, 1)
typedef struct { void *parent; int32_t style, show, result; char file[161], id[41], name[161]; } QACDIALOGINFO;
typedef struct { char level, corr[3], reserve[16]; } QACEXTENDEDDATA;
typedef struct { QACADDRESS addr; char name[160]; } QACCOMPANYDATA;
typedef struct { int32_t id, stat, phone, num[3]; char str[3][40]; } QACCITYUSERDATA;
typedef struct { int32_t id, stat, postal[4], num[3]; char str[3][40]; } QACZIPCITYUSERDATA;
typedef struct { int32_t id, segment, stat, postal, num[3]; char str[3][40]; } QACSTREETUSERDATA;
typedef struct {
	int32_t country, language, instance, metrics, date, time, zips, cities, streets, postboxes, companies, nregions, regions[64];
	char name[256];
} QACDATABASEINFO;
#pragma pack(pop)
_Static_assert(sizeof(QACDIALOGINFO) == sizeof(void *) + 375, "QACDIALOGINFO layout");
_Static_assert(sizeof(QACEXTENDEDDATA) == 20, "QACEXTENDEDDATA layout");
_Static_assert(sizeof(QACCOMPANYDATA) == 826, "QACCOMPANYDATA layout");
_Static_assert(sizeof(QACCITYUSERDATA) == 144 && sizeof(QACZIPCITYUSERDATA) == 156 && sizeof(QACSTREETUSERDATA) == 148, "user data layout");
_Static_assert(sizeof(QACDATABASEINFO) == 560, "QACDATABASEINFO layout");

enum { NOTFOUND = 0, CORRECT = 1, AUTOCORRECTED = 2, MULTIPLERESULTS = 3, NF = 4, NC = 5 }; /* NC: columns of a row, the fields and the company */

static char **rows, err[ERRLEN], db[4096];
static int nrows, inited;
static struct session {
	int used, tolerance, n, *row, *sim, status, pos;
	QACADDRESS input;
	char err[ERRLEN];
} ss[MAXSESSIONS], cs[MAXSESSIONS]; /* sessions and cursors */

#define SESSION(h) \
	if (h < 1 || h > MAXSESSIONS || !ss[h - 1].used) \
		return st_err(err, ERR_QAC_INVALID_PARAMETERS, "QAC: invalid session handle %d", h); \
	struct session *s __attribute__((unused)) = &ss[h - 1]

#define CURSOR(h) \
	if (h < 1 || h > MAXSESSIONS || !cs[h - 1].used) \
		return st_err(err, ERR_QAC_INVALID_PARAMETERS, "QAC: invalid cursor handle %d", h); \
	struct session *c = &cs[h - 1]

static char *field(QACADDRESS *a, int f)
{
	return f == 0 ? a->country : f == 1 ? a->zip : f == 2 ? a->city : a->street;
}

static const size_t fsize[NF] = { 47, 12, 52, 64 };

static void set_row(QACADDRESS *a, int r)
{
	for (int f = 0; f < NF; f++) st_copy(field(a, f), fsize[f], rows[r * NC + f]);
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
	st_norm(y, sizeof y, rows[r * NC + f]);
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
	int n = st_csv(ref, NC, &r);
	if (n < 0) return st_err(err, ERR_FILE_DOES_NOT_EXIST, "QAC: reference file %s not found", ref);
	if (rows) st_freecsv(rows, nrows, NC);
	rows = r, nrows = n, inited = 1;
	st_copy(db, sizeof db, ref);
	for (int i = 0; i < MAXSESSIONS; i++) ss[i].n = cs[i].n = 0;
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
	*status = s->status = !s->n ? NOTFOUND : s->n > 1 ? MULTIPLERESULTS : relaxed ? AUTOCORRECTED : CORRECT;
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
	*status = s->status = !s->n ? NOTFOUND : s->n > 1 ? MULTIPLERESULTS : s->sim[0] == 100 ? CORRECT : AUTOCORRECTED;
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

/* no window here: the address is checked as QACCheckAddress does, the dialog reported not shown */
uint32_t QACCheckDialog(QACDIALOGINFO *d, int32_t h, QACADDRESS *in, QACADDRESS *out, int32_t *status)
{
	d->result = 0;
	return QACCheckAddress(h, in, out, status);
}

/* the last check's result: its input with the one matching row */
static void result(struct session *s, QACADDRESS *a)
{
	*a = s->input;
	if (s->n == 1) set_row(a, s->row[0]);
}

uint32_t QACGetCheckData(int32_t h, QACADDRESS *in, QACADDRESS *out, int32_t *status)
{
	LOCKED;
	SESSION(h);
	*in = s->input, *status = s->status;
	result(s, out);
	return 0;
}

/* '1' for each of ZIP, city and street that the last check changed; the level counts them */
uint32_t QACGetExtendedData(int32_t h, QACEXTENDEDDATA *x)
{
	LOCKED;
	SESSION(h);
	memset(x, 0, sizeof *x);
	x->level = '0';
	for (int f = 1; f < NF; f++) {
		x->corr[f - 1] = s->n == 1 && !match(&s->input, s->row[0], f, 0) ? '1' : '0';
		x->level += x->corr[f - 1] - '0';
	}
	return 0;
}

/* moves entry from of the similar addresses in front of entry before (the count: to the end) */
uint32_t QACShiftAddress(int32_t h, int32_t from, int32_t before)
{
	LOCKED;
	SESSION(h);
	if (from < 0 || from >= s->n || before < 0 || before > s->n)
		return st_err(s->err, ERR_RANGE, "QAC: invalid shift %d, %d", from, before);
	int r = s->row[from], m = s->sim[from], to = before > from ? before - 1 : before;
	for (int i = from; i < to; i++) s->row[i] = s->row[i + 1], s->sim[i] = s->sim[i + 1];
	for (int i = from; i > to; i--) s->row[i] = s->row[i - 1], s->sim[i] = s->sim[i - 1];
	s->row[to] = r, s->sim[to] = m;
	return 0;
}

/* own version: the postal code is the ZIP, both centres its first two digits, the discount region its first */
static void postal(const char *zip, int32_t *p)
{
	p[0] = atoi(zip), p[1] = p[2] = p[0] / 1000, p[3] = p[0] / 10000;
}

uint32_t QACGetPostalData(int32_t h, int32_t *code, int32_t *packages, int32_t *letters, int32_t *discount)
{
	LOCKED;
	SESSION(h);
	QACADDRESS a;
	int32_t p[4];
	result(s, &a);
	postal(a.zip, p);
	*code = p[0], *packages = p[1], *letters = p[2], *discount = p[3];
	return 0;
}

/* user ids are the reference row numbers (from 1); the ZIP gives the postal data */
uint32_t QACGetUserData(int32_t h, QACCITYUSERDATA *city, QACZIPCITYUSERDATA *zip, QACSTREETUSERDATA *street,
	int32_t start, int32_t max, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = 0;
	if (start < 0 || max < 0) return st_err(s->err, ERR_RANGE, "QAC: invalid range %d, %d", start, max);
	for (int i = start, k; i < s->n && (k = *count) < max; i++, ++*count) {
		city[k].id = zip[k].id = street[k].id = s->row[i] + 1;
		postal(rows[s->row[i] * NC + 1], zip[k].postal);
		street[k].postal = zip[k].postal[0];
	}
	return 0;
}

/* the k-th row with a company at the address of row a, or -1 */
static int company(int a, int k)
{
	for (int r = 0; r < nrows; r++) {
		int f = 0;
		while (f < NF && !strcmp(rows[r * NC + f], rows[a * NC + f])) f++;
		if (f == NF && *rows[r * NC + NF] && !k--) return r;
	}
	return -1;
}

uint32_t QACGetCompanyCount(int32_t h, int32_t a, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = 0;
	if (a < 0 || a >= s->n) return st_err(s->err, ERR_RANGE, "QAC: invalid address index %d", a);
	while (company(s->row[a], *count) >= 0) ++*count;
	return 0;
}

uint32_t QACGetCompanyData(int32_t h, int32_t a, QACCOMPANYDATA *out, int32_t start, int32_t max, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = 0;
	if (a < 0 || a >= s->n || start < 0 || max < 0)
		return st_err(s->err, ERR_RANGE, "QAC: invalid address index %d or range %d, %d", a, start, max);
	for (int r; *count < max && (r = company(s->row[a], start + *count)) >= 0; ++*count) {
		out[*count].addr = s->input;
		set_row(&out[*count].addr, r);
		st_copy(out[*count].name, sizeof out->name, rows[r * NC + NF]);
	}
	return 0;
}

/* the texts stay as they are; the copy is marked with the target code page */
uint32_t QACConvertAddressCP(QACADDRESS *in, QACADDRESS *out, int32_t cp)
{
	*out = *in;
	out->code_page = cp;
	return 0;
}

/* one database: the reference file */
uint32_t QACGetDatabaseCount(int32_t *count)
{
	LOCKED;
	*count = inited;
	return inited ? 0 : st_err(err, ERR_NOT_INITIALIZED, "QAC: not initialised");
}

/* rows whose field f is set and differs from field f of every row before */
static int distinct(int f)
{
	int n = 0;
	for (int r = 0, k; r < nrows; r++) {
		for (k = 0; k < r && strcmp(rows[k * NC + f], rows[r * NC + f]); k++) {}
		n += k == r && *rows[r * NC + f];
	}
	return n;
}

uint32_t QACGetDatabaseInfo(QACDATABASEINFO *out, int32_t start, int32_t max, int32_t *count)
{
	LOCKED;
	*count = 0;
	if (!inited) return st_err(err, ERR_NOT_INITIALIZED, "QAC: not initialised");
	if (start < 0 || max < 0) return st_err(err, ERR_RANGE, "QAC: invalid range %d, %d", start, max);
	if (start > 0 || max == 0) return 0;
	memset(out, 0, sizeof *out);
	out->zips = distinct(1), out->cities = distinct(2), out->streets = distinct(3), out->companies = distinct(NF);
	st_copy(out->name, sizeof out->name, db);
	*count = 1;
	return 0;
}

/* a cursor over the reference rows matching the filter, wildcards as in QACCheckWildcardAddress */
uint32_t QACCreateCursor(const char *fields, QACADDRESS *filter, int32_t *h)
{
	LOCKED;
	(void)fields;
	*h = 0;
	if (!inited) return st_err(err, ERR_NOT_INITIALIZED, "QAC: not initialised");
	for (int i = 0; i < MAXSESSIONS; i++)
		if (!cs[i].used) {
			memset(&cs[i], 0, sizeof cs[i]);
			cs[i].used = 1, cs[i].input = *filter;
			collect(&cs[i], 1, -1);
			*h = i + 1;
			return 0;
		}
	return st_err(err, ERR_RANGE, "QAC: too many cursors");
}

uint32_t QACReadAtCursor(int32_t h, QACADDRESS *a, int32_t *end)
{
	LOCKED;
	CURSOR(h);
	*a = c->input;
	*end = c->pos >= c->n;
	if (!*end) set_row(a, c->row[c->pos++]);
	return 0;
}

uint32_t QACRestartCursor(int32_t h)
{
	LOCKED;
	CURSOR(h);
	c->pos = 0;
	return 0;
}

uint32_t QACCloseCursor(int32_t h)
{
	LOCKED;
	CURSOR(h);
	free(c->row), free(c->sim);
	c->used = 0;
	return 0;
}

void QACGetCursorError(int32_t h, char *buf, int32_t max)
{
	LOCKED;
	st_copy(buf, max, h >= 1 && h <= MAXSESSIONS && cs[h - 1].used ? cs[h - 1].err : err);
}

/* closes the sessions and cursors and drops the reference rows */
uint32_t QACFinalize(void)
{
	LOCKED;
	if (!inited) return st_err(err, ERR_NOT_INITIALIZED, "QAC: not initialised");
	for (int i = 0; i < MAXSESSIONS; i++) {
		if (ss[i].used) QACCloseSession(i + 1);
		if (cs[i].used) QACCloseCursor(i + 1);
	}
	st_freecsv(rows, nrows, NC);
	rows = NULL, nrows = inited = 0;
	return 0;
}

/* own version of the code: its digits and a mod-10 check digit (weights 3, 1); the parity is that digit as a letter (0: A) */
static uint32_t code(char *out, char *parity)
{
	int sum = 0, len = strlen(out);
	for (int i = 0; i < len; i++) sum += (out[i] - '0') * (i % 2 ? 1 : 3);
	out[len] = '0' + (10 - sum % 10) % 10, out[len + 1] = 0;
	parity[0] = 'A' + out[len] - '0', parity[1] = 0;
	return 0;
}

/* own version: ZIP, street code, house number and product code (5, 3, 3, 2 digits) and the check digit */
uint32_t QACDEUCalcLeitcode(const char *zip, int32_t street, int32_t house, int32_t product, char *lc, char *parity)
{
	LOCKED;
	if (!zip || strlen(zip) != 5 || strspn(zip, "0123456789") != 5 || street < 0 || street > 999 || house < 0 || house > 999
		|| product < 0 || product > 99)
		return st_err(err, ERR_QAC_INVALID_PARAMETERS, "QAC: invalid Leitcode input %s, %d, %d, %d", zip ? zip : "", street, house, product);
	sprintf(lc, "%s%03d%03d%02d", zip, street, house, product);
	return code(lc, parity);
}

/* own version: customer id and sequence number (6, 5 digits) and the check digit */
uint32_t QACDEUCalcIdentcode(int32_t customer, int32_t seq, char *ic, char *parity)
{
	LOCKED;
	if (customer < 0 || customer > 999999 || seq < 0 || seq > 99999)
		return st_err(err, ERR_QAC_INVALID_PARAMETERS, "QAC: invalid Identcode input %d, %d", customer, seq);
	sprintf(ic, "%06d%05d", customer, seq);
	return code(ic, parity);
}
