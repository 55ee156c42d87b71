/* Stand-in for QPH.dll, the phonetic-hash duplicate search engine. Records hold named field
   values (UTF-16 at the W entry points). Indexed records (id, type, flags) are kept in memory in
   the default database, the one plain sessions use; DB configurations are kept by name only, and a
   session opened on one (QPHCreateSessionByConfig) works on that default database too. Address
   structs (the *Adr entry points) go through a record with the fields PhoneticHash sets from one.
   The search rules are the ones [Database] SearchRules (comma-separated) names, "AdvancedSearch"
   when it names none; the advanced search is that rule. A search returns the indexed records whose
   key matches the query's: name (company and person names), ZIP and street (StreetAddr.Street),
   names and street compared by a phonetic key, ZIP as written; a query of type 0 matches every
   type. Two records compare part by part by the same key; a record's one hash index is a hash of
   it. Extended field names come from [Database] ExtendedFields (comma-separated) in QPH.ini; the
   comparison, cluster and fuzzy-hash schemas from ComparisonSchemas, ClusterSchemas and
   FuzzyHashSchemas there (one of each when it names none); a search rule's comparison schemas are
   the three key parts, Name, ZIP and Street. Every login is refused (licence). */
#include "stub.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { uint8_t b[16]; } HQPHDBRECORD;
typedef struct { int n; char **name, **val; } fields;

enum { EXCLUDE_INPUT = 1, CROSSTYPE = 2, UPDATE_STATE = 0x10000000 };
enum { INSERT = 1, DELETE, UPDATE, BATCH_INSERT, PARTIAL_UPDATE };

static struct record { int used, cp; fields f; } *recs;
static struct entry { int deleted, indexed, flags, type; HQPHDBRECORD id; fields f; } *ents;
static char **configs, **ext, err[ERRLEN];
static int nrecs, nents, nconfigs, next, inited, cache;
static char inifile[4096];
static struct session {
	int used, tolerance, batch, n, *hit, *sim, nft, *ftlevel;
	char **ftname, err[ERRLEN];
	int nhash, nthr, *thr; int64_t hash;
	struct entry in; /* the last search's input */
	int checked;
	int rule;
	int sflags;
	int extract;
} ss[MAXSESSIONS];

#define SESSION(h) \
	if (h < 1 || h > MAXSESSIONS || !ss[h - 1].used) \
		return st_err(err, ERR_QPH_INVALID_PARAMETERS, "QPH: invalid session handle %d", h); \
	struct session *s __attribute__((unused)) = &ss[h - 1]
#define RECORD(r, var) \
	if (r < 1 || r > nrecs || !recs[r - 1].used) \
		return st_err(s->err, ERR_QPH_INVALID_PARAMETERS, "QPH: invalid record handle %d", r); \
	struct record *var = &recs[r - 1]

static const char *get(fields *f, const char *name)
{
	for (int i = 0; i < f->n; i++)
		if (!strcasecmp(f->name[i], name)) return f->val[i];
	return NULL;
}

static void set(fields *f, const char *name, const char *val)
{
	int i = 0;
	while (i < f->n && strcasecmp(f->name[i], name)) i++;
	if (i == f->n) {
		f->name = realloc(f->name, sizeof(char *) * (f->n + 1));
		f->val = realloc(f->val, sizeof(char *) * (f->n + 1));
		f->name[f->n++] = strdup(name);
	} else
		free(f->val[i]);
	f->val[i] = strdup(val);
}

static void clearf(fields *f)
{
	for (int i = 0; i < f->n; i++) free(f->name[i]), free(f->val[i]);
	f->n = 0;
}

static void copyf(fields *dst, fields *src)
{
	clearf(dst);
	for (int i = 0; i < src->n; i++) set(dst, src->name[i], src->val[i]);
}

/* key components: 0 name, 1 ZIP, 2 street */
static void comp(fields *f, int c, char *out, size_t n)
{
	static const char *names[] = { "CompanyName1", "CompanyName2", "CompanyName3", "FirstName", "LastName" };
	const char *v;
	out[0] = 0;
	if (c) snprintf(out, n, "%s", (v = get(f, c == 1 ? "ZIP" : "StreetAddr.Street")) ? v : "");
	else
		for (int i = 0; i < 5; i++)
			if ((v = get(f, names[i])) && *v) snprintf(out + strlen(out), n - strlen(out), "%s%s", *out ? " " : "", v);
}

static int comp_of(const char *field)
{
	return !strcasecmp(field, "ZIP") ? 1 : strcasestr(field, "Street") ? 2 : 0;
}

/* 100: equal; 90: same phonetic key, or the street at tolerance HIGH; -1: differs (always at
   tolerance IDENT) */
static int cmp(fields *a, fields *b, int c, int level)
{
	char x[1024], y[1024], kx[1024], ky[1024];
	comp(a, c, x, sizeof x), comp(b, c, y, sizeof y);
	st_norm(kx, sizeof kx, x), st_norm(ky, sizeof ky, y);
	if (!strcmp(kx, ky)) return 100;
	if (c == 2 && level >= 3) return 90;
	if (c == 1 || level <= 0) return -1;
	st_phon(kx, sizeof kx, x), st_phon(ky, sizeof ky, y);
	return kx[0] && !strcmp(kx, ky) ? 90 : -1;
}

uint32_t QPHInitialize(const char *ini)
{
	LOCKED;
	char v[4096];
	if (st_inipath(v, sizeof v, ini, "Database", "ExtendedFields"))
		return st_err(err, ERR_FILE_DOES_NOT_EXIST, "QPH: ini file %s not found", ini ? ini : "");
	GetPrivateProfileString("Database", "ExtendedFields", "", v, sizeof v, ini);
	for (int i = 0; i < next; i++) free(ext[i]);
	next = 0;
	for (char *t = strtok(v, ", "); t; t = strtok(NULL, ", ")) {
		ext = realloc(ext, sizeof(char *) * (next + 1));
		ext[next++] = strdup(t);
	}
	st_copy(inifile, sizeof inifile, ini);
	inited = 1;
	return 0;
}

uint32_t QPHSetRecordCache(int32_t use)
{
	LOCKED;
	cache = use;
	return 0;
}

uint32_t QPHCreateSession(int32_t *h)
{
	LOCKED;
	*h = 0;
	if (!inited) return st_err(err, ERR_NOT_INITIALIZED, "QPH: not initialised");
	for (int i = 0; i < MAXSESSIONS; i++)
		if (!ss[i].used) {
			memset(&ss[i], 0, sizeof ss[i]);
			ss[i].used = 1, ss[i].tolerance = 2;
			*h = i + 1;
			return 0;
		}
	return st_err(err, ERR_RANGE, "QPH: too many sessions");
}

uint32_t QPHCreateSessionByLogin(const char *login, char *resp, int32_t size, int32_t *h)
{
	LOCKED;
	(void)login;
	st_copy(resp, size, "");
	*h = 0;
	return st_refuse(err, "QPH");
}

uint32_t QPHCreateSessionByConfigAndLogin(const char *cfg, const char *login, char *resp, int32_t size, int32_t *h)
{
	(void)cfg;
	return QPHCreateSessionByLogin(login, resp, size, h);
}

uint32_t QPHCloseSession(int32_t h)
{
	LOCKED;
	SESSION(h);
	for (int i = 0; i < s->nft; i++) free(s->ftname[i]);
	free(s->hit), free(s->sim), free(s->ftname), free(s->ftlevel);
	free(s->thr);
	clearf(&s->in.f);
	s->used = 0;
	return 0;
}

uint32_t QPHCreateRecords(int32_t h, int32_t *out, int32_t n, int32_t cp)
{
	LOCKED;
	SESSION(h);
	for (int k = 0, i = 0; k < n; k++) {
		while (i < nrecs && recs[i].used) i++;
		if (i == nrecs) {
			recs = realloc(recs, sizeof *recs * ++nrecs);
			memset(&recs[i], 0, sizeof *recs);
		}
		recs[i].used = 1, recs[i].cp = cp;
		out[k] = i + 1;
	}
	return 0;
}

uint32_t QPHCreateRecord(int32_t h, int32_t *rec)
{
	return QPHCreateRecords(h, rec, 1, 0);
}

uint32_t QPHDestroyRecords(int32_t h, int32_t *in, int32_t n)
{
	LOCKED;
	SESSION(h);
	for (int k = 0; k < n; k++) {
		RECORD(in[k], r);
		clearf(&r->f);
		r->used = 0;
	}
	return 0;
}

uint32_t QPHDestroyRecord(int32_t h, int32_t rec)
{
	return QPHDestroyRecords(h, &rec, 1);
}

uint32_t QPHSetRecordCP(int32_t h, int32_t rec, int32_t cp)
{
	LOCKED;
	SESSION(h);
	RECORD(rec, r);
	r->cp = cp; /* kept for QPHGetRecordCP; values come and go as UTF-16 through the W functions */
	return 0;
}

uint32_t QPHSetFieldValueW(int32_t h, int32_t rec, int32_t index, const uint16_t *name, const uint16_t *val)
{
	LOCKED;
	SESSION(h);
	RECORD(rec, r);
	(void)index; /* fields are addressed by name */
	char *n = st_u8(name), *v = st_u8(val);
	set(&r->f, n, v);
	free(n), free(v);
	return 0;
}

/* an unset field reads empty, an unset count "0" */
uint32_t QPHGetFieldValueW(int32_t h, int32_t rec, int32_t index, const uint16_t *name, uint16_t *buf, int32_t max)
{
	LOCKED;
	SESSION(h);
	RECORD(rec, r);
	(void)index;
	char *n = st_u8(name);
	const char *v = get(&r->f, n);
	size_t len = strlen(n);
	st_u16(buf, max, v ? v : len >= 6 && !strcasecmp(n + len - 6, ".Count") ? "0" : "");
	free(n);
	return 0;
}

uint32_t QPHGetExtendedFieldCount(int32_t h, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = next;
	return 0;
}

uint32_t QPHGetExtendedFieldName(int32_t h, int32_t i, char *buf, int32_t max)
{
	LOCKED;
	SESSION(h);
	if (i < 0 || i >= next) return st_err(s->err, ERR_RANGE, "QPH: no extended field %d", i);
	st_copy(buf, max, ext[i]);
	return 0;
}

uint32_t QPHFinalize(void)
{
	LOCKED;
	if (!inited) return st_err(err, ERR_NOT_INITIALIZED, "QPH: not initialised");
	inited = 0;
	return 0;
}

uint32_t QPHClearRecord(int32_t h, int32_t rec)
{
	LOCKED;
	SESSION(h);
	RECORD(rec, r);
	clearf(&r->f);
	return 0;
}

uint32_t QPHCopyRecord(int32_t h, int32_t src, int32_t dst)
{
	LOCKED;
	SESSION(h);
	RECORD(src, a);
	RECORD(dst, b);
	if (a != b) copyf(&b->f, &a->f), b->cp = a->cp;
	return 0;
}

uint32_t QPHGetRecordCP(int32_t h, int32_t rec, int32_t *cp)
{
	LOCKED;
	SESSION(h);
	RECORD(rec, r);
	*cp = r->cp;
	return 0;
}

/* the engine's fields: the address fields the records carry, then the extended fields */
static const char *recfields[] = { "CompanyName1", "CompanyName2", "CompanyName3", "Title", "FirstName", "LastName",
	"Country", "ZIP", "City", "StreetAddr", "StreetAddr.Street", "StreetAddr.House", "TelGroup.Count" };
#define NFIELDS (int)(sizeof recfields / sizeof *recfields)

static const char *fieldname(int i)
{
	return i < 0 || i >= NFIELDS + next ? NULL : i < NFIELDS ? recfields[i] : ext[i - NFIELDS];
}

uint32_t QPHGetFieldCount(int32_t h, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = NFIELDS + next;
	return 0;
}

uint32_t QPHGetFieldIndex(int32_t h, const char *name, int32_t *index)
{
	LOCKED;
	SESSION(h);
	for (*index = 0; fieldname(*index); ++*index)
		if (name && !strcasecmp(fieldname(*index), name)) return 0;
	*index = -1;
	return st_err(s->err, ERR_QPH_INVALID_PARAMETERS, "QPH: unknown field %s", name ? name : "");
}

uint32_t QPHGetFieldName(int32_t h, int32_t i, char *buf, int32_t max)
{
	LOCKED;
	SESSION(h);
	if (!fieldname(i)) return st_err(s->err, ERR_RANGE, "QPH: no field %d", i);
	st_copy(buf, max, fieldname(i));
	return 0;
}

uint32_t QPHSetFieldsW(int32_t h, int32_t rec, const uint16_t **names, const uint16_t **vals, int32_t n)
{
	uint32_t rc = 0;
	for (int i = 0; i < n && !rc; i++) rc = QPHSetFieldValueW(h, rec, -1, names[i], vals[i]);
	return rc;
}

/* the count of the names [Database] <key> of the ini lists (comma-separated, dflt when unset);
   name k goes to out */
static int inilist(const char *key, const char *dflt, int k, char *out, int size)
{
	char v[4096];
	int n = 0;
	GetPrivateProfileString("Database", key, dflt, v, sizeof v, inifile);
	for (char *t = strtok(v, ", "); t; t = strtok(NULL, ", "), n++)
		if (n == k) st_copy(out, size, t);
	return n;
}

/* the stand-in's own schemas: those [Database] <key> of the ini names, or one */
static int nschemas(const char *key)
{
	int n = inilist(key, "", -1, NULL, 0);
	return n ? n : 1;
}

#define SCHEMA(key, i) \
	if (i < 0 || i >= nschemas(key)) return st_err(s->err, ERR_QPH_INVALID_PARAMETERS, "QPH: no schema %d in %s", i, key)

static uint32_t schemacount(int32_t h, const char *key, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = nschemas(key);
	return 0;
}

uint32_t QPHGetComparisonSchemaCount(int32_t h, int32_t *count)
{
	return schemacount(h, "ComparisonSchemas", count);
}

uint32_t QPHGetClusterSchemaCount(int32_t h, int32_t *count)
{
	return schemacount(h, "ClusterSchemas", count);
}

uint32_t QPHGetFuzzyHashSchemaCount(int32_t h, int32_t *count)
{
	return schemacount(h, "FuzzyHashSchemas", count);
}

/* the stand-in's own hash index, one for any schema: FNV-1a of its phonetic key (name, ZIP, street) */
static uint32_t build(int32_t h, const char *key, int32_t schema, int32_t rec)
{
	LOCKED;
	SESSION(h);
	SCHEMA(key, schema);
	RECORD(rec, r);
	char v[1024], k[1024];
	uint64_t x = 14695981039346656037ull;
	for (int c = 0; c < 3; c++) {
		comp(&r->f, c, v, sizeof v);
		(c == 1 ? st_norm : st_phon)(k, sizeof k, v);
		for (size_t i = 0; i <= strlen(k); i++) x = (x ^ (unsigned char)k[i]) * 1099511628211ull;
	}
	s->hash = x, s->nhash = 1;
	return 0;
}

uint32_t QPHBuildHashIndexes(int32_t h, int32_t schema, int32_t rec)
{
	return build(h, "ClusterSchemas", schema, rec);
}

uint32_t QPHBuildAllHashIndexes(int32_t h, int32_t rec)
{
	return build(h, "ClusterSchemas", 0, rec);
}

uint32_t QPHBuildFuzzyHashIndexes(int32_t h, int32_t schema, int32_t rec)
{
	return build(h, "FuzzyHashSchemas", schema, rec);
}

uint32_t QPHGetHashIndexCount(int32_t h, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = s->nhash;
	return 0;
}

typedef struct { char s[32]; } QPHHASHSTRING;

/* the hash indexes built last from start on, as numbers (str NULL) or as strings */
static uint32_t hashes(int32_t h, int64_t *num, QPHHASHSTRING *str, int32_t start, int32_t max, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = 0;
	if (start < 0) return st_err(s->err, ERR_RANGE, "QPH: invalid start index %d", start);
	for (int i = start; i < s->nhash && *count < max; i++, ++*count)
		if (str) snprintf(str[*count].s, sizeof str->s, "%016llx", (unsigned long long)s->hash);
		else num[*count] = s->hash;
	return 0;
}

uint32_t QPHGetHashIndexes(int32_t h, int64_t *out, int32_t start, int32_t max, int32_t *count)
{
	return hashes(h, out, NULL, start, max, count);
}

uint32_t QPHGetHashIndexesAsStrings(int32_t h, QPHHASHSTRING *out, int32_t start, int32_t max, int32_t *count)
{
	return hashes(h, NULL, out, start, max, count);
}

uint32_t QPHHashIndexToString(const int64_t *index, QPHHASHSTRING *out)
{
	snprintf(out->s, sizeof out->s, "%016llx", (unsigned long long)*index);
	return 0;
}

uint32_t QPHStringToHashIndex(const QPHHASHSTRING *in, int64_t *out)
{
	LOCKED;
	char *end;
	*out = strtoull(in->s, &end, 16);
	return *in->s && !*end ? 0 : st_err(err, ERR_QPH_INVALID_PARAMETERS, "QPH: invalid hash string %.32s", in->s);
}

/* the stand-in's own comparison in any schema: the mean of cmp over name, ZIP and street, -1 as 0 */
static int similarity(struct session *s, fields *a, fields *b)
{
	int sim = 0;
	for (int c = 0, v; c < 3; c++) sim += (v = cmp(a, b, c, s->tolerance)) > 0 ? v : 0;
	return sim / 3;
}

uint32_t QPHCompareRecords(int32_t h, int32_t schema, int32_t rec1, int32_t rec2, int32_t *sim)
{
	LOCKED;
	SESSION(h);
	SCHEMA("ComparisonSchemas", schema);
	RECORD(rec1, a);
	RECORD(rec2, b);
	*sim = similarity(s, &a->f, &b->f);
	return 0;
}

uint32_t QPHCompareRecordWithList(int32_t h, int32_t schema, int32_t rec, const int32_t *list, int32_t n, int32_t *sims)
{
	LOCKED;
	SESSION(h);
	SCHEMA("ComparisonSchemas", schema);
	RECORD(rec, a);
	for (int i = 0; i < n; i++) {
		RECORD(list[i], b);
		sims[i] = similarity(s, &a->f, &b->f);
	}
	return 0;
}

/* per session and comparison schema; until set, 100 (certain) and 90 (uncertain): cmp's two levels */
static uint32_t threshold(int32_t h, int32_t schema, int uncertain, int32_t *out, int32_t val)
{
	LOCKED;
	SESSION(h);
	SCHEMA("ComparisonSchemas", schema);
	for (; s->nthr <= schema; s->nthr++) {
		s->thr = realloc(s->thr, sizeof(int) * 2 * (s->nthr + 1));
		s->thr[2 * s->nthr] = 100, s->thr[2 * s->nthr + 1] = 90;
	}
	if (out) *out = s->thr[2 * schema + uncertain];
	else s->thr[2 * schema + uncertain] = val;
	return 0;
}

uint32_t QPHGetCertainDuplicateThreshold(int32_t h, int32_t schema, int32_t *t)
{
	return threshold(h, schema, 0, t, 0);
}

uint32_t QPHSetCertainDuplicateThreshold(int32_t h, int32_t schema, int32_t t)
{
	return threshold(h, schema, 0, NULL, t);
}

uint32_t QPHGetUncertainDuplicateThreshold(int32_t h, int32_t schema, int32_t *t)
{
	return threshold(h, schema, 1, t, 0);
}

uint32_t QPHSetUncertainDuplicateThreshold(int32_t h, int32_t schema, int32_t t)
{
	return threshold(h, schema, 1, NULL, t);
}

static struct entry *find(HQPHDBRECORD *id, int type)
{
	for (int i = 0; i < nents; i++)
		if (!ents[i].deleted && ents[i].type == type && !memcmp(&ents[i].id, id, sizeof *id)) return &ents[i];
	return NULL;
}

/* a batch insert keeps the record unsearchable until the batch indexing; a partial update with
   UPDATE_STATE_FLAG changes the flags only */
uint32_t QPHDBIndexRecord(int32_t h, int32_t indexing, int32_t flags, int32_t type, int32_t rec, HQPHDBRECORD *id)
{
	LOCKED;
	SESSION(h);
	RECORD(rec, r);
	struct entry *e = find(id, type);
	if (indexing < INSERT || indexing > PARTIAL_UPDATE) return st_err(s->err, ERR_QPH_INVALID_PARAMETERS, "QPH: invalid indexing type %d", indexing);
	if (indexing == BATCH_INSERT && !s->batch) return st_err(s->err, ERR_QPH_INVALID_PARAMETERS, "QPH: no batch insert started");
	if (indexing == DELETE || (indexing == PARTIAL_UPDATE && (flags & UPDATE_STATE))) {
		if (!e) return st_err(s->err, ERR_QPH_ADDRESS_DOES_NOT_EXIST, "QPH: the address is not in the database");
		e->deleted = indexing == DELETE;
		e->flags = flags & ~UPDATE_STATE;
		return 0;
	}
	if (!e) {
		ents = realloc(ents, sizeof *ents * ++nents);
		e = &ents[nents - 1];
		memset(e, 0, sizeof *e);
		e->id = *id, e->type = type;
	}
	e->flags = flags, e->indexed = indexing != BATCH_INSERT;
	copyf(&e->f, &r->f);
	return 0;
}

uint32_t QPHDBSetToleranceLevel(int32_t h, int32_t level)
{
	LOCKED;
	SESSION(h);
	if (level < 0 || level > 3) return st_err(s->err, ERR_QPH_INVALID_PARAMETERS, "QPH: invalid tolerance level %d", level);
	s->tolerance = level;
	return 0;
}

/* copies the name of search rule k; returns the number of rules */
static int rules(int k, char *out, int size)
{
	return inilist("SearchRules", "AdvancedSearch", k, out, size);
}

/* a search rule by name, or by id when no name is given; -1: none */
static int rule(int32_t id, const char *name)
{
	char t[256];
	for (int k = 0; rules(k, t, sizeof t) > k; k++)
		if (name && *name ? !strcasecmp(t, name) : k == id) return k;
	return -1;
}

/* tolerances per field for the searches by rule (the stand-in keeps one set for all its rules) */
uint32_t QPHDBSetFieldsTolerances(int32_t h, int32_t rid, const char *name, char **fieldnames, int32_t *levels, int32_t n)
{
	LOCKED;
	SESSION(h);
	if (rule(rid, name) < 0) return st_err(s->err, ERR_QPH_INVALID_PARAMETERS, "QPH: unknown search rule %s", name ? name : "");
	for (int i = 0; i < n; i++) {
		s->ftname = realloc(s->ftname, sizeof(char *) * (s->nft + 1));
		s->ftlevel = realloc(s->ftlevel, sizeof(int) * (s->nft + 1));
		s->ftname[s->nft] = strdup(fieldnames[i]);
		s->ftlevel[s->nft++] = levels[i];
	}
	return 0;
}

/* the mean of the key components' similarities (each in v), at the session's tolerance and, in a
   search by rule, the field tolerances; -1: a component differs */
static int simil(struct session *s, fields *a, fields *b, int byrule, int *v)
{
	int level[3] = { s->tolerance, s->tolerance, s->tolerance }, sim = 0;
	for (int i = 0; byrule && i < s->nft; i++) level[comp_of(s->ftname[i])] = s->ftlevel[i];
	for (int c = 0; c < 3; c++) sim = (v[c] = cmp(a, b, c, level[c])) < 0 || sim < 0 ? -1 : sim + v[c];
	return sim < 0 ? -1 : sim / 3;
}

/* ri: the search rule, -1 for none; the input is kept as the session's check data */
static uint32_t search(int32_t h, int ri, int32_t sflags, int32_t flags, HQPHDBRECORD *id, int32_t type, int32_t rec, int32_t *count)
{
	LOCKED;
	SESSION(h);
	RECORD(rec, r);
	copyf(&s->in.f, &r->f);
	s->in.id = *id, s->in.type = type, s->in.flags = flags, s->checked = 1, s->rule = ri, s->sflags = sflags;
	s->n = 0;
	for (int i = 0; i < nents; i++) {
		struct entry *e = &ents[i];
		int sim, v[3];
		if (e->deleted || !e->indexed || (!(sflags & CROSSTYPE) && type != 0 && e->type != type) ||
			((sflags & EXCLUDE_INPUT) && !memcmp(&e->id, id, sizeof *id)))
			continue;
		if ((sim = simil(s, &r->f, &e->f, ri >= 0, v)) < 0) continue;
		s->hit = realloc(s->hit, sizeof(int) * (s->n + 1));
		s->sim = realloc(s->sim, sizeof(int) * (s->n + 1));
		int k = s->n++;
		for (; k > 0 && s->sim[k - 1] < sim; k--) s->hit[k] = s->hit[k - 1], s->sim[k] = s->sim[k - 1];
		s->hit[k] = i, s->sim[k] = sim;
	}
	*count = s->n;
	return 0;
}

uint32_t QPHDBSearchDuplicates(int32_t h, int32_t sflags, int32_t flags, HQPHDBRECORD *id, int32_t type, int32_t rec, int32_t *count)
{
	return search(h, -1, sflags, flags, id, type, rec, count);
}

uint32_t QPHDBPerformSearch(int32_t h, int32_t rid, const char *name, int32_t sflags, int32_t flags, HQPHDBRECORD *id, int32_t type, int32_t rec, int32_t *count, int32_t *resflags);

uint32_t QPHDBAdvancedSearch(int32_t h, int32_t sflags, int32_t flags, HQPHDBRECORD *id, int32_t type, int32_t rec, int32_t *count)
{
	int32_t res;
	return QPHDBPerformSearch(h, -1, "AdvancedSearch", sflags, flags, id, type, rec, count, &res);
}

uint32_t QPHDBGetFoundAddressCount(int32_t h, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = s->n;
	return 0;
}

uint32_t QPHDBGetRecords(int32_t h, int32_t *flags, int32_t *types, int32_t *out, HQPHDBRECORD *ids, int32_t *sims, int32_t start, int32_t max, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = 0;
	if (start < 0) return st_err(s->err, ERR_RANGE, "QPH: invalid start index %d", start);
	for (int i = start; i < s->n && *count < max; i++, ++*count) {
		struct entry *e = &ents[s->hit[i]];
		RECORD(out[*count], r);
		copyf(&r->f, &e->f);
		flags[*count] = e->flags, types[*count] = e->type, ids[*count] = e->id, sims[*count] = s->sim[i];
	}
	return 0;
}

/* the index in ents of the start-th record of the database, deleted ones left out */
static int nth(int start)
{
	int i = 0;
	for (int k = 0; i < nents && k < start; i++) k += !ents[i].deleted;
	return i;
}

/* the database's records in order, deleted ones left out, read into the caller's records; the
   next index is -1 once a read starts past the end */
uint32_t QPHDBReadAddressesTable(int32_t h, int32_t *flags, int32_t *types, int32_t *out, HQPHDBRECORD *ids, int32_t start, int32_t max, int32_t *count, int32_t *nextidx)
{
	LOCKED;
	SESSION(h);
	*count = 0;
	for (int i = nth(start); i < nents && *count < max; i++) {
		if (ents[i].deleted) continue;
		RECORD(out[*count], r);
		copyf(&r->f, &ents[i].f);
		flags[*count] = ents[i].flags, types[*count] = ents[i].type, ids[(*count)++] = ents[i].id;
	}
	*nextidx = *count ? start + *count : -1;
	return 0;
}

uint32_t QPHDBBeginBatchInsert(int32_t h)
{
	LOCKED;
	SESSION(h);
	if (s->batch) return st_err(s->err, ERR_QPH_INVALID_PARAMETERS, "QPH: batch insert already started");
	s->batch = 1;
	return 0;
}

uint32_t QPHDBEndBatchInsert(int32_t h)
{
	LOCKED;
	SESSION(h);
	if (!s->batch) return st_err(s->err, ERR_QPH_INVALID_PARAMETERS, "QPH: no batch insert started");
	s->batch = 0;
	return 0;
}

uint32_t QPHDBCancelBatch(int32_t h)
{
	LOCKED;
	SESSION(h);
	s->batch = 0;
	return 0;
}

/* indexes every batch-inserted record, synchronously */
uint32_t QPHDBRunBatchIndexing(int32_t h)
{
	LOCKED;
	SESSION(h);
	for (int i = 0; i < nents; i++) ents[i].indexed = 1;
	return 0;
}

uint32_t QPHDBGetBatchIndexingProgress(int32_t h, int32_t *progress)
{
	LOCKED;
	SESSION(h);
	int total = 0, done = 0;
	for (int i = 0; i < nents; i++) total += !ents[i].deleted, done += !ents[i].deleted && ents[i].indexed;
	*progress = total ? 100 * done / total : 100;
	return 0;
}

/* INSERT while any session has a batch insert open */
uint32_t QPHDBGetBatchStatus(int32_t h, int32_t *status)
{
	LOCKED;
	SESSION(h);
	*status = 0;
	for (int i = 0; i < MAXSESSIONS; i++) *status |= ss[i].used && ss[i].batch;
	return 0;
}

static int config(const char *name)
{
	for (int i = 0; i < nconfigs; i++)
		if (!strcasecmp(configs[i], name)) return i;
	return -1;
}

uint32_t QPHDBCreateDBConfig(const char *name, const char *descr)
{
	LOCKED;
	(void)descr;
	if (!name || !*name) return st_err(err, ERR_QPH_INVALID_PARAMETERS, "QPH: configuration name missing");
	if (config(name) >= 0) return st_err(err, ERR_QPH_CONFIG_EXISTS, "QPH: configuration %s already exists", name);
	configs = realloc(configs, sizeof(char *) * (nconfigs + 1));
	configs[nconfigs++] = strdup(name);
	return 0;
}

uint32_t QPHDBDeleteDBConfig(const char *name, int32_t must_exist)
{
	LOCKED;
	int i = name ? config(name) : -1;
	if (i < 0) return must_exist ? st_err(err, ERR_QPH_GENERAL, "QPH: configuration %s does not exist", name ? name : "") : 0;
	free(configs[i]);
	configs[i] = configs[--nconfigs];
	return 0;
}

/* a plain session on an existing DB configuration */
uint32_t QPHCreateSessionByConfig(const char *cfg, int32_t *h)
{
	LOCKED;
	*h = 0;
	if (!cfg || config(cfg) < 0) return st_err(err, ERR_QPH_GENERAL, "QPH: configuration %s does not exist", cfg ? cfg : "");
	return QPHCreateSession(h);
}

uint32_t QPHDBConfigExists(const char *name, int32_t *exists)
{
	LOCKED;
	*exists = name && config(name) >= 0;
	return 0;
}

uint32_t QPHDBGetConfigCount(int32_t *count)
{
	LOCKED;
	*count = nconfigs;
	return 0;
}

uint32_t QPHDBGetConfigName(int32_t i, char *buf, int32_t max)
{
	LOCKED;
	if (i < 0 || i >= nconfigs) return st_err(err, ERR_RANGE, "QPH: no configuration %d", i);
	st_copy(buf, max, configs[i]);
	return 0;
}

/* stand-in's own: a template is an existing configuration, and a configuration holds only its name */
uint32_t QPHDBCreateDBConfigByTemplate(const char *tmpl, const char *name, const char *descr)
{
	LOCKED;
	if (!tmpl || config(tmpl) < 0) return st_err(err, ERR_QPH_GENERAL, "QPH: template %s does not exist", tmpl ? tmpl : "");
	return QPHDBCreateDBConfig(name, descr);
}

uint32_t QPHDBGetAddressCount(int32_t h, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = 0;
	for (int i = 0; i < nents; i++) *count += !ents[i].deleted;
	return 0;
}

/* the address struct PhoneticHash.cs marshals (QPHDBADDRESS_Internal), strings in UTF-16 */
typedef struct {
	int32_t flags;
	HQPHDBRECORD id;
	int32_t type;
	uint16_t company1[256];
	uint16_t company2[256];
	uint16_t company3[256];
	uint16_t title[64];
	uint16_t first[64];
	uint16_t last[256];
	uint16_t country[48];
	uint16_t zip[16];
	uint16_t city[52];
	uint16_t street[64];
	uint16_t house[24];
	uint16_t postbox[24];
} QPHDBADDRESS;
_Static_assert(sizeof(QPHDBADDRESS) == 2784, "QPHDBADDRESS_Internal is 2784 bytes");

/* its strings and the record fields PhoneticHash sets from them (the post box has none) */
#define ADR(m, name) { name, offsetof(QPHDBADDRESS, m), sizeof ((QPHDBADDRESS *)0)->m / 2 }
static const struct { const char *name; size_t off; int n; } adr[] = {
	ADR(company1, "CompanyName1"), ADR(company2, "CompanyName2"), ADR(company3, "CompanyName3"),
	ADR(title, "Title"), ADR(first, "FirstName"), ADR(last, "LastName"), ADR(country, "Country"),
	ADR(zip, "ZIP"), ADR(city, "City"), ADR(street, "StreetAddr.Street"), ADR(house, "StreetAddr.House")
};
#define NADR (int)(sizeof adr / sizeof *adr)

/* the address as a new record of those fields; the caller destroys it */
static uint32_t torec(int32_t h, QPHDBADDRESS *a, int32_t *r)
{
	uint32_t e = QPHCreateRecord(h, r);
	if (!e) set(&recs[*r - 1].f, "StreetAddr", "");
	for (int i = 0; !e && i < NADR; i++) {
		char *v = st_u8((uint16_t *)((char *)a + adr[i].off));
		set(&recs[*r - 1].f, adr[i].name, v);
		free(v);
	}
	return e;
}

static void toadr(QPHDBADDRESS *a, struct entry *e)
{
	memset(a, 0, sizeof *a);
	a->flags = e->flags, a->type = e->type, a->id = e->id;
	for (int i = 0; i < NADR; i++) st_u16((uint16_t *)((char *)a + adr[i].off), adr[i].n, get(&e->f, adr[i].name));
}

/* the code page is left alone: the struct's strings are UTF-16 */
uint32_t QPHDBGetAddresses(int32_t h, int32_t cp, QPHDBADDRESS *out, int32_t *sims, int32_t start, int32_t max, int32_t *count)
{
	LOCKED;
	SESSION(h);
	(void)cp;
	*count = 0;
	if (start < 0) return st_err(s->err, ERR_RANGE, "QPH: invalid start index %d", start);
	for (int i = start; i < s->n && *count < max; i++, ++*count)
		toadr(&out[*count], &ents[s->hit[i]]), sims[*count] = s->sim[i];
	return 0;
}

uint32_t QPHDBGetAddressByID(int32_t h, HQPHDBRECORD *id, int32_t type, QPHDBADDRESS *out, int32_t *found)
{
	LOCKED;
	SESSION(h);
	struct entry *e = find(id, type);
	if ((*found = e != NULL)) toadr(out, e);
	return 0;
}

uint32_t QPHDBGetRecordByID(int32_t h, HQPHDBRECORD *id, int32_t type, int32_t *flags, int32_t rec, int32_t *found)
{
	LOCKED;
	SESSION(h);
	RECORD(rec, r);
	struct entry *e = find(id, type);
	if ((*found = e != NULL)) copyf(&r->f, &e->f), *flags = e->flags;
	return 0;
}

/* rule, search flags and result flags of the session's last search; the stand-in keeps every hit,
   so no result flag (found address limit exceeded) is ever set */
static uint32_t lastcheck(struct session *s, int32_t *rid, char *name, int32_t size, int32_t *sflags, int32_t *resflags)
{
	if (!s->checked) return st_err(s->err, ERR_QPH_GENERAL, "QPH: no search made in this session");
	st_copy(name, size, "");
	rules(s->rule, name, size);
	*rid = s->rule, *sflags = s->sflags, *resflags = 0;
	return 0;
}

uint32_t QPHDBGetCheckData(int32_t h, int32_t *rid, char *name, int32_t size, int32_t rec, HQPHDBRECORD *id, int32_t *type, int32_t *flags, int32_t *sflags, int32_t *resflags)
{
	LOCKED;
	SESSION(h);
	RECORD(rec, r);
	uint32_t e = lastcheck(s, rid, name, size, sflags, resflags);
	if (!e) copyf(&r->f, &s->in.f), *id = s->in.id, *type = s->in.type, *flags = s->in.flags;
	return e;
}

uint32_t QPHDBGetCheckDataAdr(int32_t h, int32_t *rid, char *name, int32_t size, int32_t cp, QPHDBADDRESS *a, int32_t *sflags, int32_t *resflags)
{
	LOCKED;
	SESSION(h);
	(void)cp;
	uint32_t e = lastcheck(s, rid, name, size, sflags, resflags);
	if (!e) toadr(a, &s->in);
	return e;
}

/* stand-in's own: the comparison schemas of every rule are its three key components */
static const char *schemas[] = { "Name", "ZIP", "Street" };

uint32_t QPHDBGetComparisonSchemaCount(int32_t h, int32_t rid, const char *name, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = 0;
	if (rule(rid, name) < 0) return st_err(s->err, ERR_QPH_INVALID_PARAMETERS, "QPH: unknown search rule %s", name ? name : "");
	*count = 3;
	return 0;
}

/* stand-in's own, as the count */
uint32_t QPHDBGetComparisonSchemaName(int32_t h, int32_t rid, const char *name, int32_t i, char *buf, int32_t max)
{
	LOCKED;
	SESSION(h);
	if (rule(rid, name) < 0) return st_err(s->err, ERR_QPH_INVALID_PARAMETERS, "QPH: unknown search rule %s", name ? name : "");
	if (i < 0 || i >= 3) return st_err(s->err, ERR_RANGE, "QPH: no comparison schema %d", i);
	st_copy(buf, max, schemas[i]);
	return 0;
}

/* stand-in's own: per key component, the similarity of found address i to the last search's input */
uint32_t QPHDBGetSimilarities(int32_t h, int32_t i, int32_t *sims, int32_t start, int32_t max, int32_t *count)
{
	LOCKED;
	SESSION(h);
	int v[3];
	*count = 0;
	if (i < 0 || i >= s->n || start < 0) return st_err(s->err, ERR_RANGE, "QPH: no found address %d", i);
	simil(s, &s->in.f, &ents[s->hit[i]].f, s->rule >= 0, v);
	for (int c = start; c < 3 && *count < max; c++) sims[(*count)++] = v[c] < 0 ? 0 : v[c];
	return 0;
}

uint32_t QPHDBGetToleranceLevel(int32_t h, int32_t *level)
{
	LOCKED;
	SESSION(h);
	*level = s->tolerance;
	return 0;
}

/* stand-in's own: the schemas named (',' or ';' between) get their component's similarity; the pair
   is a sure duplicate when every component is equal, unsure when a search by rule finds it */
uint32_t QPHDBCompareRecords(int32_t h, int32_t rid, const char *rname, const char *names, int32_t n, int32_t rec1, int32_t rec2, int32_t *sims, int32_t *status)
{
	LOCKED;
	SESSION(h);
	RECORD(rec1, a);
	RECORD(rec2, b);
	char list[1024];
	int v[3], sim, c = 0;
	if (rule(rid, rname) < 0) return st_err(s->err, ERR_QPH_INVALID_PARAMETERS, "QPH: unknown search rule %s", rname ? rname : "");
	sim = simil(s, &a->f, &b->f, 1, v);
	st_copy(list, sizeof list, names);
	char *t = strtok(list, ",;");
	for (int i = 0; i < n; i++, t = strtok(NULL, ",;")) {
		for (c = 0; t && c < 3 && strcasecmp(t, schemas[c]); c++);
		if (!t || c == 3) return st_err(s->err, ERR_QPH_INVALID_PARAMETERS, "QPH: unknown comparison schema %s", t ? t : "");
		sims[i] = v[c] < 0 ? 0 : v[c];
	}
	*status = sim == 100 ? 2 : sim >= 0;
	return 0;
}

uint32_t QPHDBCompareAddresses(int32_t h, int32_t rid, const char *rname, const char *names, int32_t n, QPHDBADDRESS *a1, QPHDBADDRESS *a2, int32_t *sims, int32_t *status)
{
	LOCKED;
	int32_t r1 = 0, r2 = 0;
	uint32_t e = torec(h, a1, &r1);
	if (!e && !(e = torec(h, a2, &r2))) e = QPHDBCompareRecords(h, rid, rname, names, n, r1, r2, sims, status);
	if (r1) QPHDestroyRecord(h, r1);
	if (r2) QPHDestroyRecord(h, r2);
	return e;
}

uint32_t QPHDBPerformSearch(int32_t h, int32_t rid, const char *name, int32_t sflags, int32_t flags, HQPHDBRECORD *id, int32_t type, int32_t rec, int32_t *count, int32_t *resflags)
{
	LOCKED;
	SESSION(h);
	int k = rule(rid, name);
	*count = *resflags = 0;
	if (k < 0) return st_err(s->err, ERR_QPH_INVALID_PARAMETERS, "QPH: unknown search rule %s", name ? name : "");
	return search(h, k, sflags, flags, id, type, rec, count);
}

uint32_t QPHDBPerformSearchAdr(int32_t h, int32_t rid, const char *name, int32_t sflags, QPHDBADDRESS *a, int32_t *count, int32_t *resflags)
{
	LOCKED;
	int32_t r;
	uint32_t e = torec(h, a, &r);
	if (!e) e = QPHDBPerformSearch(h, rid, name, sflags, a->flags, &a->id, a->type, r, count, resflags), QPHDestroyRecord(h, r);
	return e;
}

uint32_t QPHDBSearchDuplicatesAdr(int32_t h, int32_t sflags, QPHDBADDRESS *a, int32_t *count)
{
	LOCKED;
	int32_t r;
	uint32_t e = torec(h, a, &r);
	if (!e) e = QPHDBSearchDuplicates(h, sflags, a->flags, &a->id, a->type, r, count), QPHDestroyRecord(h, r);
	return e;
}

uint32_t QPHDBAdvancedSearchAdr(int32_t h, int32_t sflags, QPHDBADDRESS *a, int32_t *count)
{
	LOCKED;
	int32_t r;
	uint32_t e = torec(h, a, &r);
	if (!e) e = QPHDBAdvancedSearch(h, sflags, a->flags, &a->id, a->type, r, count), QPHDestroyRecord(h, r);
	return e;
}

uint32_t QPHDBIndexAddress(int32_t h, int32_t indexing, QPHDBADDRESS *a)
{
	LOCKED;
	int32_t r;
	uint32_t e = torec(h, a, &r);
	if (!e) e = QPHDBIndexRecord(h, indexing, a->flags, a->type, r, &a->id), QPHDestroyRecord(h, r);
	return e;
}

/* as QPHDBReadAddressesTable, into address structs; the next index is -1 once the table ends
   within the read, as PhoneticHash's record path reads it */
uint32_t QPHDBReadAddressesTableAdr(int32_t h, int32_t cp, QPHDBADDRESS *out, int32_t start, int32_t max, int32_t *count, int32_t *nextidx)
{
	LOCKED;
	SESSION(h);
	(void)cp;
	*count = 0;
	for (int i = nth(start); i < nents && *count < max; i++)
		if (!ents[i].deleted) toadr(&out[(*count)++], &ents[i]);
	*nextidx = *count < max ? -1 : start + *count;
	return 0;
}

uint32_t QPHDBGetSearchRuleCount(int32_t h, int32_t *count)
{
	LOCKED;
	SESSION(h);
	*count = rules(-1, NULL, 0);
	return 0;
}

uint32_t QPHDBGetSearchRuleIdByName(int32_t h, const char *name, int32_t *id)
{
	LOCKED;
	SESSION(h);
	if ((*id = rule(-1, name)) < 0) return st_err(s->err, ERR_QPH_INVALID_PARAMETERS, "QPH: unknown search rule %s", name ? name : "");
	return 0;
}

uint32_t QPHDBGetSearchRuleNameById(int32_t h, int32_t id, char *buf, int32_t max)
{
	LOCKED;
	SESSION(h);
	if (rule(id, NULL) < 0) return st_err(s->err, ERR_RANGE, "QPH: no search rule %d", id);
	rules(id, buf, max);
	return 0;
}

/* the table reads the same in and out of a data extraction: only its state is kept */
uint32_t QPHDBBeginDataExtraction(int32_t h)
{
	LOCKED;
	SESSION(h);
	if (s->extract) return st_err(err, ERR_QPH_INVALID_PARAMETERS, "QPH: data extraction already started");
	s->extract = 1;
	return 0;
}

uint32_t QPHDBEndDataExtraction(int32_t h)
{
	LOCKED;
	SESSION(h);
	if (!s->extract) return st_err(err, ERR_QPH_INVALID_PARAMETERS, "QPH: no data extraction started");
	s->extract = 0;
	return 0;
}

/* stand-in's own: it keeps no index apart from the records' fields, so a rebuild makes every record
   searchable, as the batch indexing does */
uint32_t QPHDBRunDatabaseRebuild(int32_t h)
{
	return QPHDBRunBatchIndexing(h);
}

/* stand-in's own: initial (0) and batch (1) indexing index the same way */
uint32_t QPHDBSetBatchIndexingType(int32_t h, int32_t type)
{
	LOCKED;
	SESSION(h);
	if (type < 0 || type > 1) return st_err(s->err, ERR_QPH_INVALID_PARAMETERS, "QPH: invalid batch indexing type %d", type);
	return 0;
}

void QPHGetError(char *buf, int32_t max)
{
	LOCKED;
	st_copy(buf, max, err);
}

void QPHGetSessionError(int32_t h, char *buf, int32_t max)
{
	LOCKED;
	st_copy(buf, max, h >= 1 && h <= MAXSESSIONS && ss[h - 1].used ? ss[h - 1].err : err);
}
