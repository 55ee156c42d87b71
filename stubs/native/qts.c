/* Stand-in for QTS.dll, the telephone search engine behind beltavia.garmebex.TS.TelephoneSearch.
   Phone-book rows come from the ';'-separated file
   (LastName;FirstName;CompanyName;Country;ZIP;City;Street;House;PhoneType;PhoneCode;PhoneNumber)
   named by [Database] ReferenceFile in QTS.ini. Every login is refused (licence); plain sessions
   search by number, or by name and city. */
#include "stub.h"
#include <ctype.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
	int32_t type;
	char code[24], number[44];
} QTSPHONE;

typedef struct {
	int32_t flags, code_page;
	char company1[256], company2[256], company3[256], salutation[12], title[64], first[64], last[256],
		country[48], zip[16], city[52], street[64], house[24];
	int32_t tel_count;
	QTSPHONE tel[5];
} QTSRECORD;
_Static_assert(sizeof(QTSRECORD) == 1740, "QTSRECORD layout");

enum { LAST, FIRST, COMPANY, COUNTRY, ZIP, CITY, STREET, HOUSE, TYPE, CODE, NUMBER, NF };
enum { NOTFOUND = 0, RECORD_FOUND = 1, MULTIPLERESULTS = 4 };
enum { INCLUDE_FIRSTNAME = 256, USE_TOLERANCE = 512, INVALID_QUERY = 2 };

static char **rows, err[ERRLEN];
static int nrows, inited;
static struct session {
	int used, tolerance, n, *row, *sim;
	char err[ERRLEN];
} ss[MAXSESSIONS];

#define SESSION(h) \
	if (h < 1 || h > MAXSESSIONS || !ss[h - 1].used) \
		return st_err(err, ERR_GENERAL, "QTS: invalid session handle %d", h); \
	struct session *s __attribute__((unused)) = &ss[h - 1]

static void digits(char *out, const char *s)
{
	for (; *s; s++) if (isdigit((unsigned char)*s)) *out++ = *s;
	*out = 0;
}

/* 100: equal, 80: same phonetic key when tolerant, 0: differs */
static int same(const char *a, const char *b, int tolerant)
{
	char x[512], y[512];
	st_norm(x, sizeof x, a), st_norm(y, sizeof y, b);
	if (!strcmp(x, y)) return 100;
	st_phon(x, sizeof x, a), st_phon(y, sizeof y, b);
	return tolerant && x[0] && !strcmp(x, y) ? 80 : 0;
}

static void to_record(QTSRECORD *r, int i)
{
	char **v = rows + i * NF;
	memset(r, 0, sizeof *r);
	r->flags = 7; /* name, address and telephone may be returned */
	st_copy(r->last, sizeof r->last, v[LAST]);
	st_copy(r->first, sizeof r->first, v[FIRST]);
	st_copy(r->company1, sizeof r->company1, v[COMPANY]);
	st_copy(r->country, sizeof r->country, v[COUNTRY]);
	st_copy(r->zip, sizeof r->zip, v[ZIP]);
	st_copy(r->city, sizeof r->city, v[CITY]);
	st_copy(r->street, sizeof r->street, v[STREET]);
	st_copy(r->house, sizeof r->house, v[HOUSE]);
	r->tel_count = 1;
	r->tel[0].type = atoi(v[TYPE]);
	st_copy(r->tel[0].code, sizeof r->tel[0].code, v[CODE]);
	st_copy(r->tel[0].number, sizeof r->tel[0].number, v[NUMBER]);
}

/* by the first telephone number when given (the code too when given), else by last name or
   company and city (first name too with INCLUDE_FIRSTNAME); returns 0 for a query with neither */
static int search(struct session *s, uint32_t flags, const QTSRECORD *q)
{
	char qn[64], qc[64], rn[64], rc[64];
	const char *name = q->last[0] ? q->last : q->company1;
	int tolerant = (flags & USE_TOLERANCE) && s->tolerance >= 2;
	digits(qn, q->tel_count > 0 ? q->tel[0].number : ""), digits(qc, q->tel_count > 0 ? q->tel[0].code : "");
	s->n = 0;
	if (!qn[0] && (!name[0] || !q->city[0])) return 0;
	for (int i = 0; i < nrows; i++) {
		char **v = rows + i * NF;
		int sim = 100;
		if (qn[0]) {
			digits(rn, v[NUMBER]), digits(rc, v[CODE]);
			sim = !strcmp(qn, rn) && (!qc[0] || !strcmp(qc, rc)) ? 100 : 0;
		} else {
			int n = same(name, q->last[0] ? v[LAST] : v[COMPANY], tolerant), c = same(q->city, v[CITY], tolerant);
			int f = (flags & INCLUDE_FIRSTNAME) && q->first[0] ? same(q->first, v[FIRST], tolerant) : 100;
			sim = n && c && f ? (n + c + f) / 3 : 0;
		}
		if (!sim) continue;
		s->row = realloc(s->row, sizeof(int) * (s->n + 1));
		s->sim = realloc(s->sim, sizeof(int) * (s->n + 1));
		s->row[s->n] = i;
		s->sim[s->n++] = sim;
	}
	return 1;
}

uint32_t QTSInitialize(const char *ini)
{
	LOCKED;
	char ref[4096], **r;
	if (st_inipath(ref, sizeof ref, ini, "Database", "ReferenceFile"))
		return st_err(err, ERR_FILE_DOES_NOT_EXIST, "QTS: ini file %s not found", ini ? ini : "");
	int n = st_csv(ref, NF, &r);
	if (n < 0) return st_err(err, ERR_FILE_DOES_NOT_EXIST, "QTS: reference file %s not found", ref);
	if (rows) st_freecsv(rows, nrows, NF);
	rows = r, nrows = n, inited = 1;
	for (int i = 0; i < MAXSESSIONS; i++) ss[i].n = 0;
	return 0;
}

uint32_t QTSCreateSession(int32_t *h)
{
	LOCKED;
	*h = 0;
	if (!inited) return st_err(err, ERR_NOT_INITIALIZED, "QTS: not initialised");
	for (int i = 0; i < MAXSESSIONS; i++)
		if (!ss[i].used) {
			memset(&ss[i], 0, sizeof ss[i]);
			ss[i].used = 1, ss[i].tolerance = 2;
			*h = i + 1;
			return 0;
		}
	return st_err(err, ERR_RANGE, "QTS: too many sessions");
}

uint32_t QTSCreateSessionByLogin(const char *login, char *resp, int32_t size, int32_t *h)
{
	LOCKED;
	(void)login;
	st_copy(resp, size, "");
	*h = 0;
	return st_refuse(err, "QTS");
}

uint32_t QTSCloseSession(int32_t h)
{
	LOCKED;
	SESSION(h);
	free(s->row), free(s->sim);
	s->used = 0;
	return 0;
}

int32_t QTSIsValidSessionHandle(int32_t h)
{
	LOCKED;
	return h >= 1 && h <= MAXSESSIONS && ss[h - 1].used;
}

uint32_t QTSSetToleranceLevel(int32_t h, int32_t level)
{
	LOCKED;
	SESSION(h);
	if (level < 0 || level > 3) return st_err(s->err, ERR_GENERAL, "QTS: invalid tolerance level %d", level);
	s->tolerance = level;
	return 0;
}

uint32_t QTSBatchSearch(int32_t h, uint32_t flags, QTSRECORD *in, QTSRECORD *out, int32_t *status, int32_t *result)
{
	LOCKED;
	SESSION(h);
	*result = search(s, flags, in) ? 0 : INVALID_QUERY;
	*status = !s->n ? NOTFOUND : s->n > 1 ? MULTIPLERESULTS : RECORD_FOUND;
	if (s->n == 1) to_record(out, s->row[0]);
	else *out = *in;
	return 0;
}

uint32_t QTSInteractiveSearch(int32_t h, uint32_t flags, QTSRECORD *in, int32_t *count, int32_t *result)
{
	LOCKED;
	SESSION(h);
	*result = search(s, flags | INCLUDE_FIRSTNAME | USE_TOLERANCE, in) ? 0 : INVALID_QUERY;
	*count = s->n;
	return 0;
}

uint32_t QTSGetFoundRecordCount(int32_t h, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = s->n;
	return 0;
}

uint32_t QTSGetRecords(int32_t h, QTSRECORD *out, int32_t *sims, int32_t start, int32_t max, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = 0;
	if (start < 0 || max < 0) return st_err(s->err, ERR_RANGE, "QTS: invalid range %d, %d", start, max);
	for (int i = start; i < s->n && *count < max; i++, ++*count) {
		to_record(&out[*count], s->row[i]);
		sims[*count] = s->sim[i];
	}
	return 0;
}

void QTSGetError(char *buf, int32_t max)
{
	LOCKED;
	st_copy(buf, max, err);
}

void QTSGetSessionError(int32_t h, char *buf, int32_t max)
{
	LOCKED;
	st_copy(buf, max, h >= 1 && h <= MAXSESSIONS && ss[h - 1].used ? ss[h - 1].err : err);
}
