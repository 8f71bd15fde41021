/*
 * CtApi.c - stand-in for the Citect SCADA client API library (CtApi.dll), for running and testing
 * the connector on Linux. CtApi.targets builds it with gcc into libCtApi.so next to the
 * assemblies; JaldeMex.Data.CitectClient.NativeMethods loads it through [DllImport("CtApi.dll")].
 * No SCADA server is involved: every answer comes from a plain text data file. Only the entry
 * points that the C# code calls are here.
 *
 * ERRORS: a failing call returns FALSE/NULL and sets errno to 0x10000000 + a CitectApiError code
 * (JaldeMex.Data.CitectClient/src/CitectApiError.cs): ObjectNotFound (347) for no rows / end of a find, BadHandle (269)
 * for a NULL, unknown, freed or not-open handle, PropertyDoesNotExist (348) for an unknown field
 * or list item property, TagNotFound (424), InvalidFunction (292) for a Cicode command the data
 * file does not answer, InvalidArgument (274) for a NULL string or a malformed query, BufferOverrun
 * (258) when the answer does not fit the buffer (it is cut), NoServer (281) for a server listed
 * offline, the code of a fail line for a table read it names. When ctOpenEx finds no data file
 * at the path named (the server cannot be reached) it fails with the plain system code 2
 * (ERROR_FILE_NOT_FOUND), below 0x10000000, as the real library passes system errors on. A
 * successful call sets errno to 0 (ctListEvent: NULL with errno 0 = drained).
 * All calls are serialised by one mutex.
 *
 * DATA FILE: its path is the environment variable CTAPI_STUB_DATA. ctOpenEx reads it; ctOpenEx,
 * ctCicode, ctFindFirst(Ex), ctTagReadEx, ctTagWrite, ctListAdd(Ex), ctListRead and ctListEvent
 * re-read it whenever the path, size or modification time changed (tag writes are then lost). A
 * missing or unreadable file keeps the data last read. One entry per line; blank lines and lines
 * starting with # are ignored; words and values are trimmed; names compare case-insensitively.
 *
 *   cicode <command text> = <answer>
 *       Answer of ctCicode for exactly this command text as the C# code builds it, e.g.
 *       Version(0), TimeInfo(2), DateInfo(5), Time(1), ClusterIsActive("C1"),
 *       ServerInfoEx("Server",0,"Alarm","C1"), ServerIsOnline("Srv","C1"),
 *       ServerGetProperty("Srv","RDBMemTime","C1"), ProjectInfo("0","0"). '*' in <command text>
 *       matches any text; the first matching line wins. The answer may be empty. No line ->
 *       InvalidFunction, except ClusterIsActive("X"), answered from the ACTIVE field of cluster X.
 *       The connection only turns Open when Time(1) is answered. Version(1) is the minor number
 *       as the server gives it: 7.30 is Version(0) = 7, Version(1) = 30.
 *   cluster <name> [<active 0|1, default 1>] [| FIELD=value ...]
 *       A row of the Cluster table with fields NAME and ACTIVE.
 *   row <table> | FIELD=value | FIELD=value ...
 *       A row of any other table (Tag, Trend, Alarm, ...), fields as given. A CLUSTER field ties
 *       the row to that cluster.
 *   tag <name> | Value=<v> [| Timestamp=...] [| Cluster=<c>] [| <quality property>=...]
 *       A variable tag for ctTagReadEx / ctTagWrite and the list API. ctListItem property n reads
 *       the field 1 Value, 2 Timestamp, 3 ValueTimestamp, 4 QualityTimestamp, 5 QualityGeneral,
 *       6 QualitySubStatus, 7 QualityLimit, 8 QualityExtendedSubStatus, 9 QualityDataSourceError,
 *       10 QualityOverride, 11 QualityControlMode; a missing field reads as "". ctTagWrite
 *       replaces Value in memory.
 *   trend <tag> | DateTime=<s> | MSeconds=<ms> | Value=<v> | Quality=<q> [| Cluster=<c>]
 *       A trend sample for TRNQUERY. Times are seconds since 1970 UTC (+ milliseconds).
 *   almquery <tag> | DateTime=<s> | MSeconds=<ms> | Value=<mask> | Comment=<text>
 *                  [| Cluster=<c>] [| Type=<DigAlm|AnaAlm|...>]
 *       A row for ALMQUERY.
 *   soe | TIMEDATE=<s> | MSEC=<ms> | LOGTIME=<filetime> | TAG=<t> | CLUSTER=<c> | ... any fields
 *       A row for SOEQUERY. TIMEDATE is in seconds since 1970 UTC (the unit the C# filter uses).
 *   offline <computer>
 *       The server <computer> does not answer (compared without case with the computer argument
 *       of ctOpenEx): ctOpenEx to it fails, and so do ctCicode, ctFindFirst(Ex), ctTagReadEx,
 *       ctTagWrite and ctListNew on a client opened to it.
 *   fail <table> | CLUSTER=<c> | CODE=<n>
 *       A read of <table> (ctFindFirstEx) for cluster <c> fails with CitectApiError <n>, as a
 *       server does for a cluster it cannot reach, e.g. 418 (ClusterNoServer: the cluster has no
 *       server for that table) or 416 (DataBrowseNoNextCluster). Reads with another or no cluster
 *       argument are not affected.
 *   A field value cannot contain '|'. Rows hand back exactly the fields given; ctGetProperty of
 *   a field the row lacks fails, so give every field the reader asks for. Other lines are
 *   reported on stderr and skipped.
 *
 * QUERIES (ctFindFirst / ctFindFirstEx; table names compare case-insensitively):
 *   <table>   rows of that table.
 *   TRNQUERY,<endSec>,<endMs>,<periodSec>,<n>,<tag>,<display>,<dataMode>[,<instant>,<periodMs>]
 *             trend rows of <tag> with end - n*period < DateTime+MSeconds/1000 <= end, the last
 *             <n> of them, in time order. Display mode, data mode, instant and sample period are
 *             ignored: the samples come back raw.
 *   ALMQUERY,<type>,<tag>,<startSec>,<startMs>,<endSec>,<endMs>,<period>
 *             almquery rows of <tag> with start <= time <= end, in time order; <type> must equal
 *             the row's Type when both are given (" " = any). The period is ignored.
 *   SOEQUERY,<startFileTime>,<endFileTime>
 *             soe rows whose LOGTIME (the time the server logged the event) lies in the range, or
 *             TIMEDATE+MSEC/1000 for rows without LOGTIME; in that time order. A time field value
 *             above 1e13 is taken as a FILETIME (100 ns since 1601), else as seconds since 1970.
 *   <tag> above is "<cluster>.<tag>" (or ':'), ".<tag>" or "<tag>" and matches a line's name
 *   alone or its Cluster field + '.' + name. A row whose time field is missing is left out.
 *   The cluster argument: empty or NULL matches every row, else rows without a CLUSTER field and
 *   rows whose CLUSTER equals it.
 * FILTERS: NULL, "" and "*" match all. Otherwise ';' separates clauses that must all hold. A
 *   clause is FIELD op value (op = >= <=; value bare or "quoted" with ^" and ^^),
 *   combined with NOT, AND, OR and parentheses. Numbers compare numerically, text without case;
 *   '=' with '*' in the value is a wildcard match. A clause without an operator (Station2.*) is a
 *   wildcard on the TAG field (NAME when there is none). A comparison on a field the row lacks is
 *   unknown (NOT unknown = unknown, three-valued AND/OR); a clause that ends unknown, or that
 *   cannot be parsed (e.g. an unquoted value with spaces), counts as true.
 */
#define _POSIX_C_SOURCE 200809L
#include <ctype.h>
#include <errno.h>
#include <math.h>
#include <pthread.h>
#include <stddef.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

typedef int BOOL;

enum { E_BUFFER_OVERRUN = 258, E_FILE_DOES_NOT_EXIST = 261, E_BAD_HANDLE = 269, E_INVALID_ARGUMENT = 274,
       E_NO_SERVER = 281, E_INVALID_FUNCTION = 292, E_OBJECT_NOT_FOUND = 347, E_PROPERTY_DOES_NOT_EXIST = 348, E_TAG_NOT_FOUND = 424 };

static pthread_mutex_t mutex = PTHREAD_MUTEX_INITIALIZER;
#define LOCK() pthread_mutex_lock(&mutex)
/* A plain system code (negated in DONE's code argument): the data file is not found. */
#define SYS_FILE_NOT_FOUND (-2)
/* Takes the result under the lock, unlocks, sets errno last (nothing may change it after) and
 * returns. A negative code is a plain system code, a positive one a Citect code. */
#define DONE(ret, code) do { __typeof__(ret) r_ = (ret); int e_ = (code); \
    pthread_mutex_unlock(&mutex); errno = e_ < 0 ? -e_ : e_ ? 0x10000000 + e_ : 0; return r_; } while (0)

/* ---- data ---- */

enum { K_CICODE, K_ROW, K_TAG, K_TREND, K_ALMQUERY, K_SOE, K_OFFLINE = 7, K_FAIL };
struct field { char *name, *value; };
struct row { int kind; char *key; int nf; struct field *f; };
struct db { int refs, n, cap; struct row *rows; };

static struct db *db;
static char *db_path;
static struct stat db_stat;

static char *dup(const char *s)
{
    char *d = strdup(s ? s : "");
    if (!d) abort();
    return d;
}

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

static const char *get(const struct row *r, const char *name)
{
    for (int i = 0; i < r->nf; i++)
        if (!strcasecmp(r->f[i].name, name)) return r->f[i].value;
    return NULL;
}

static void set(struct row *r, const char *name, const char *value)
{
    for (int i = 0; i < r->nf; i++)
        if (!strcasecmp(r->f[i].name, name)) { free(r->f[i].value); r->f[i].value = dup(value); return; }
    r->f = realloc(r->f, (r->nf + 1) * sizeof *r->f);
    if (!r->f) abort();
    r->f[r->nf].name = dup(name);
    r->f[r->nf++].value = dup(value);
}

static void db_release(struct db *d)
{
    if (!d || --d->refs > 0) return;
    for (int i = 0; i < d->n; i++) {
        for (int j = 0; j < d->rows[i].nf; j++) { free(d->rows[i].f[j].name); free(d->rows[i].f[j].value); }
        free(d->rows[i].f);
        free(d->rows[i].key);
    }
    free(d->rows);
    free(d);
}

static struct db *db_load(const char *path)
{
    static const char *kinds[] = { "cicode", "row", "tag", "trend", "almquery", "soe", "cluster", "offline", "fail" };
    FILE *fp = fopen(path, "r");
    char *line = NULL, *s, *rest, *bar, *eq, word[16];
    size_t cap = 0, len;
    int lineno = 0, kind;
    struct db *d;
    if (!fp) return NULL;
    d = calloc(1, sizeof *d);
    if (!d) abort();
    d->refs = 1;
    while (getline(&line, &cap, fp) >= 0) {
        struct row r = { 0 };
        lineno++;
        s = trim(line);
        if (!*s || *s == '#') continue;
        len = strcspn(s, " \t|");
        snprintf(word, sizeof word, "%.*s", (int)len, s);
        rest = s + len;
        for (kind = 0; kind < 9 && strcasecmp(word, kinds[kind]); kind++) {}
        eq = strchr(rest, '=');
        if (kind == 9 || (kind == K_CICODE && !eq)) {
            fprintf(stderr, "CtApi stub: %s:%d: line skipped\n", path, lineno);
            continue;
        }
        if (kind == K_CICODE) {                      /* cicode <command> = <answer> */
            *eq = 0;
            r.kind = kind;
            r.key = dup(trim(rest));
            set(&r, "ANSWER", trim(eq + 1));
        } else {
            bar = strchr(rest, '|');
            if (bar) *bar++ = 0;
            rest = trim(rest);
            r.kind = kind == 6 ? K_ROW : kind;
            if (kind == 6) {                         /* cluster <name> [<active>] */
                char *active = rest;
                while (*active && !isspace((unsigned char)*active)) active++;
                if (*active) *active++ = 0;
                active = trim(active);
                r.key = dup("Cluster");
                set(&r, "NAME", rest);
                set(&r, "ACTIVE", *active ? active : "1");
            } else {
                r.key = dup(kind == K_SOE ? "" : rest);
            }
            while (bar) {                            /* | FIELD=value */
                char *part = bar;
                bar = strchr(part, '|');
                if (bar) *bar++ = 0;
                if ((eq = strchr(part, '=')) != NULL) {
                    *eq = 0;
                    set(&r, trim(part), trim(eq + 1));
                }
            }
        }
        if (d->n == d->cap) {
            d->cap = 2 * d->cap + 16;
            if (!(d->rows = realloc(d->rows, d->cap * sizeof *d->rows))) abort();
        }
        d->rows[d->n++] = r;
    }
    free(line);
    fclose(fp);
    return d;
}

/* Re-reads the data file when its path, size or modification time changed. */
static int db_refresh(void)
{
    const char *path = getenv("CTAPI_STUB_DATA");
    struct stat st;
    struct db *d;
    if (!path || !*path || stat(path, &st) != 0) return db ? 0 : E_FILE_DOES_NOT_EXIST;
    if (db && !strcmp(path, db_path) && st.st_dev == db_stat.st_dev && st.st_ino == db_stat.st_ino
        && st.st_size == db_stat.st_size && st.st_mtim.tv_sec == db_stat.st_mtim.tv_sec
        && st.st_mtim.tv_nsec == db_stat.st_mtim.tv_nsec)
        return 0;
    if (!(d = db_load(path))) return db ? 0 : E_FILE_DOES_NOT_EXIST;
    db_release(db);
    db = d;
    free(db_path);
    db_path = dup(path);
    db_stat = st;
    return 0;
}

/* ---- matching ---- */

/* Case-insensitive match where '*' stands for any text. */
static int wild(const char *p, const char *s)
{
    for (; *p; p++, s++) {
        if (*p == '*') {
            while (*p == '*') p++;
            if (!*p) return 1;
            for (; *s; s++)
                if (wild(p, s)) return 1;
            return 0;
        }
        if (!*s || tolower((unsigned char)*p) != tolower((unsigned char)*s)) return 0;
    }
    return !*s;
}

/* q is "tag", ".tag", "cluster.tag" or "cluster:tag"; the row holds the tag name and Cluster. */
static int name_matches(const char *q, const struct row *r)
{
    const char *cl = get(r, "CLUSTER");
    size_t n = cl ? strlen(cl) : 0;
    if (!strcasecmp(q, r->key)) return 1;
    if ((*q == '.' || *q == ':') && !strcasecmp(q + 1, r->key)) return 1;
    return n && !strncasecmp(q, cl, n) && (q[n] == '.' || q[n] == ':') && !strcasecmp(q + n + 1, r->key);
}

static int cluster_ok(const struct row *r, const char *cluster)
{
    const char *c;
    return !cluster || !*cluster || !(c = get(r, "CLUSTER")) || !strcasecmp(c, cluster);
}

/* Filter clauses, three-valued: 0 false, 1 true, 2 unknown. */
struct parser { const char *s; const struct row *r; int err; };

static int is_number(const char *s, double *d)
{
    char *e;
    if (!*s) return 0;
    *d = strtod(s, &e);
    while (isspace((unsigned char)*e)) e++;
    return !*e;
}

static void skip_ws(struct parser *p)
{
    while (isspace((unsigned char)*p->s)) p->s++;
}

static int keyword(struct parser *p, const char *k)
{
    size_t n = strlen(k);
    skip_ws(p);
    if (strncasecmp(p->s, k, n) || isalnum((unsigned char)p->s[n]) || p->s[n] == '_') return 0;
    p->s += n;
    return 1;
}

static int compare(const char *field, const char *op, const char *value)
{
    double a, b;
    int eq = !strcmp(op, "="), c;
    if (eq && strchr(value, '*')) return wild(value, field);
    c = is_number(field, &a) && is_number(value, &b) ? (a > b) - (a < b) : strcasecmp(field, value);
    if (eq) return c == 0;
    if (!strcmp(op, ">=")) return c >= 0;
    if (!strcmp(op, "<=")) return c <= 0;
    return 2;
}

static int parse_comparison(struct parser *p)
{
    char name[64], op[3], value[256];
    size_t n = 0;
    const char *field;
    skip_ws(p);
    for (; isalnum((unsigned char)*p->s) || *p->s == '_'; p->s++)
        if (n < sizeof name - 1) name[n++] = *p->s;
    name[n] = 0;
    skip_ws(p);
    for (n = 0; n < 2 && *p->s && strchr("=<>!", *p->s); p->s++) op[n++] = *p->s;
    op[n] = 0;
    if (!*name || !n) { p->err = 1; return 2; }
    skip_ws(p);
    n = 0;
    if (*p->s == '"') {
        for (p->s++; *p->s && *p->s != '"'; p->s++) {
            if (*p->s == '^' && p->s[1]) p->s++;
            if (n < sizeof value - 1) value[n++] = *p->s;
        }
        if (*p->s != '"') { p->err = 1; return 2; }
        p->s++;
    } else {
        for (; *p->s && !isspace((unsigned char)*p->s) && *p->s != ')'; p->s++)
            if (n < sizeof value - 1) value[n++] = *p->s;
    }
    value[n] = 0;
    field = get(p->r, name);
    return field ? compare(field, op, value) : 2;
}

static int parse_or(struct parser *p);

static int parse_unary(struct parser *p)
{
    int v;
    if (keyword(p, "NOT")) {
        v = parse_unary(p);
        return v == 2 ? 2 : !v;
    }
    skip_ws(p);
    if (*p->s != '(') return parse_comparison(p);
    p->s++;
    v = parse_or(p);
    skip_ws(p);
    if (*p->s == ')') p->s++;
    else p->err = 1;
    return v;
}

static int parse_and(struct parser *p)
{
    int v = parse_unary(p), w;
    while (!p->err && keyword(p, "AND")) {
        w = parse_unary(p);
        v = (!v || !w) ? 0 : (v == 2 || w == 2) ? 2 : 1;
    }
    return v;
}

static int parse_or(struct parser *p)
{
    int v = parse_and(p), w;
    while (!p->err && keyword(p, "OR")) {
        w = parse_and(p);
        v = (v == 1 || w == 1) ? 1 : (v == 2 || w == 2) ? 2 : 0;
    }
    return v;
}

static int clause_holds(const char *c, const struct row *r)
{
    struct parser p = { c, r, 0 };
    int v;
    if (!*c || !strcmp(c, "*")) return 1;
    if (!strpbrk(c, "=<>!")) {
        const char *f = get(r, "TAG");
        if (!f) f = get(r, "NAME");
        return !f || wild(c, f);
    }
    v = parse_or(&p);
    skip_ws(&p);
    return p.err || *p.s || v != 0;
}

static int filter_holds(const char *filter, const struct row *r)
{
    char *buf, *start, *s;
    int quoted = 0, ok = 1;
    if (!filter) return 1;
    buf = dup(filter);
    for (start = s = buf; ok; s++) {
        if (*s == '^' && quoted && s[1]) s++;
        else if (*s == '"') quoted = !quoted;
        else if (!*s || (*s == ';' && !quoted)) {
            int end = !*s;
            *s = 0;
            ok = clause_holds(trim(start), r);
            start = s + 1;
            if (end) break;
        }
    }
    free(buf);
    return ok;
}

/* ---- handles ---- */

enum { H_CLIENT = 0x43540001, H_FIND, H_OBJECT, H_LIST, H_ITEM };
struct hdr { int kind; struct hdr *next; };
struct client { struct hdr h; int open; char *computer; };
struct find { struct hdr h, obj; struct db *db; struct row **rows; int n, pos; };
struct list { struct hdr h; int n; struct item **items; };
#define NPROPS 12
struct item { struct hdr h; struct list *list; char *tag; char *prop[NPROPS]; int pending, missing; };
static const char *prop_names[NPROPS] = { "", "Value", "Timestamp", "ValueTimestamp", "QualityTimestamp",
    "QualityGeneral", "QualitySubStatus", "QualityLimit", "QualityExtendedSubStatus",
    "QualityDataSourceError", "QualityOverride", "QualityControlMode" };

static struct hdr *live;

static void *add_handle(struct hdr *h, int kind)
{
    h->kind = kind;
    h->next = live;
    live = h;
    return h;
}

static void drop_handle(struct hdr *h)
{
    for (struct hdr **pp = &live; *pp; pp = &(*pp)->next)
        if (*pp == h) { *pp = h->next; return; }
}

static void *handle(void *p, int kind)
{
    for (struct hdr *h = live; p && h; h = h->next)
        if (h == p) return h->kind == kind ? p : NULL;
    return NULL;
}

static void *alloc(size_t n)
{
    void *p = calloc(1, n);
    if (!p) abort();
    return p;
}

static int copy_out(char *buf, int len, const char *s)
{
    size_t n = strlen(s);
    if (!buf || len <= 0) return E_INVALID_ARGUMENT;
    if (n >= (size_t)len) {
        memcpy(buf, s, len - 1);
        buf[len - 1] = 0;
        return E_BUFFER_OVERRUN;
    }
    memcpy(buf, s, n + 1);
    return 0;
}

/* Whether the data file lists the computer as offline. */
static int offline(const char *computer)
{
    for (int i = 0; db && i < db->n; i++)
        if (db->rows[i].kind == K_OFFLINE && !strcasecmp(db->rows[i].key, computer)) return 1;
    return 0;
}

/* The open client behind h, after re-reading the data file; NULL with *e set when h is not an
 * open client or its server is offline. */
static struct client *open_client(void *h, int *e)
{
    struct client *c = handle(h, H_CLIENT);
    *e = c && c->open ? db_refresh() : E_BAD_HANDLE;
    if (!*e && offline(c->computer)) *e = E_NO_SERVER;
    return *e ? NULL : c;
}

/* ---- session and Cicode ---- */

void *ctClientCreate(void)
{
    LOCK();
    DONE(add_handle(alloc(sizeof(struct client)), H_CLIENT), 0);
}

BOOL ctOpenEx(const char *computer, const char *user, const char *password, unsigned mode, void *h)
{
    struct client *c;
    const char *path = getenv("CTAPI_STUB_DATA");
    struct stat st;
    int e;
    (void)user; (void)password; (void)mode;
    LOCK();
    if (!(c = handle(h, H_CLIENT))) DONE(0, E_BAD_HANDLE);
    if (!path || stat(path, &st) != 0) DONE(0, SYS_FILE_NOT_FOUND);
    if ((e = db_refresh())) DONE(0, e);
    if (offline(computer ? computer : "")) DONE(0, E_NO_SERVER);
    free(c->computer);
    c->computer = dup(computer);
    c->open = 1;
    DONE(1, 0);
}

BOOL ctCancelIO(void *h, void *overlapped)
{
    (void)overlapped;
    LOCK();
    if (h && !handle(h, H_CLIENT)) DONE(0, E_BAD_HANDLE);
    DONE(1, 0);
}

BOOL ctCloseEx(void *h, BOOL destroy)
{
    struct client *c;
    LOCK();
    if (!h) DONE(1, 0);
    if (!(c = handle(h, H_CLIENT))) DONE(0, E_BAD_HANDLE);
    c->open = 0;
    if (destroy) {
        drop_handle(&c->h);
        free(c->computer);
        free(c);
    }
    DONE(1, 0);
}

/* ClusterIsActive("X") without a cicode line: the ACTIVE field of cluster X. */
static const char *cluster_active(const char *cmd)
{
    static const char prefix[] = "ClusterIsActive(\"";
    size_t n = sizeof prefix - 1, len = strlen(cmd);
    if (len < n + 2 || strncasecmp(cmd, prefix, n) || strcmp(cmd + len - 2, "\")")) return NULL;
    for (int i = 0; i < db->n; i++) {
        const struct row *r = &db->rows[i];
        const char *name = r->kind == K_ROW && !strcasecmp(r->key, "Cluster") ? get(r, "NAME") : NULL;
        if (name && strlen(name) == len - n - 2 && !strncasecmp(name, cmd + n, len - n - 2)) return get(r, "ACTIVE");
    }
    return NULL;
}

BOOL ctCicode(void *h, const char *cmd, void *hwin, unsigned mode, char *buf, int len, void *overlapped)
{
    const char *answer = NULL;
    char *text;
    int e;
    (void)hwin; (void)mode; (void)overlapped;
    LOCK();
    if (!open_client(h, &e)) DONE(0, e);
    if (!cmd) DONE(0, E_INVALID_ARGUMENT);
    text = dup(cmd);
    cmd = trim(text);
    for (int i = 0; i < db->n && !answer; i++)
        if (db->rows[i].kind == K_CICODE && wild(db->rows[i].key, cmd)) answer = get(&db->rows[i], "ANSWER");
    if (!answer) answer = cluster_active(cmd);
    free(text);
    if (!answer) DONE(0, E_INVALID_FUNCTION);
    e = copy_out(buf, len, answer);
    DONE(!e, e);
}

/* ---- find ---- */

struct hit { double t; int i; struct row *r; };

static int by_time(const void *a, const void *b)
{
    const struct hit *x = a, *y = b;
    return x->t < y->t ? -1 : x->t > y->t ? 1 : x->i - y->i;
}

static char *next_part(char **s)
{
    char *p = *s, *c;
    if (!p) return NULL;
    if ((c = strchr(p, ','))) *c++ = 0;
    *s = c;
    return p;
}

/* Seconds since 1970 from seconds since 1970 or (above 1e13) a FILETIME. */
static double seconds(const char *v)
{
    double d = atof(v);
    return d > 1e13 ? d / 1e7 - 11644473600.0 : d;
}

/* The time a query row is placed at; 0 when the row has no time field. */
static int row_time(const struct row *r, double *t)
{
    const char *v, *ms = r->kind == K_SOE ? "MSEC" : "MSeconds";
    if (r->kind == K_SOE && (v = get(r, "LOGTIME"))) ms = NULL;
    else v = get(r, r->kind == K_SOE ? "TIMEDATE" : "DateTime");
    if (!v) return 0;
    *t = seconds(v);
    if (ms && (v = get(r, ms))) *t += atof(v) / 1000.0;
    return 1;
}

/* Fills f->rows with the rows the table / query, filter and cluster select. */
static int run_query(struct find *f, const char *table, const char *filter, const char *cluster)
{
    char *q = dup(table), *s = q, *a[10] = { 0 };
    const char *name = NULL, *type = NULL, *v;
    int kind = K_ROW, n = 0, max = -1, low_open = 0;
    double lo = -HUGE_VAL, hi = HUGE_VAL, t;
    struct hit *hits = alloc((db->n + 1) * sizeof *hits), *first = hits;
    while (n < 10 && (a[n] = next_part(&s))) n++;
    for (int i = 0; cluster && *cluster && i < db->n; i++) {   /* fail <table> | CLUSTER=<c> */
        struct row *r = &db->rows[i];
        if (r->kind == K_FAIL && !strcasecmp(r->key, trim(a[0])) && (v = get(r, "CLUSTER")) && !strcasecmp(v, cluster)
            && (v = get(r, "CODE")) && atoi(v) > 0) {
            free(hits);
            free(q);
            return atoi(v);
        }
    }
    if (!strcasecmp(trim(a[0]), "TRNQUERY")) {
        if (n < 6) goto bad;
        kind = K_TREND; name = trim(a[5]);
        hi = atof(a[1]) + atof(a[2]) / 1000.0;
        max = atoi(a[4]);
        lo = hi - max * atof(a[3]);
        low_open = 1;
    } else if (!strcasecmp(trim(a[0]), "ALMQUERY")) {
        if (n < 7) goto bad;
        kind = K_ALMQUERY; type = trim(a[1]); name = trim(a[2]);
        lo = atof(a[3]) + atof(a[4]) / 1000.0;
        hi = atof(a[5]) + atof(a[6]) / 1000.0;
    } else if (!strcasecmp(trim(a[0]), "SOEQUERY")) {
        if (n < 3) goto bad;
        kind = K_SOE;
        lo = seconds(a[1]);
        hi = seconds(a[2]);
    }
    n = 0;
    for (int i = 0; i < db->n; i++) {
        struct row *r = &db->rows[i];
        if (r->kind != kind || (kind == K_ROW && strcasecmp(r->key, trim(a[0])))) continue;
        if (name && !name_matches(name, r)) continue;
        if (type && *type && (v = get(r, "Type")) && strcasecmp(v, type)) continue;
        t = 0;
        if (kind != K_ROW && (!row_time(r, &t) || t > hi || t < lo || (low_open && t == lo))) continue;
        if (!cluster_ok(r, cluster) || !filter_holds(filter, r)) continue;
        hits[n].t = t; hits[n].i = i; hits[n++].r = r;
    }
    if (kind != K_ROW) qsort(hits, n, sizeof *hits, by_time);
    if (max >= 0 && n > max) { first = hits + n - max; n = max; }   /* the last <n> */
    f->rows = alloc((n + 1) * sizeof *f->rows);
    for (int i = 0; i < n; i++) f->rows[i] = first[i].r;
    f->n = n;
    free(hits);
    free(q);
    return n ? 0 : E_OBJECT_NOT_FOUND;
bad:
    free(hits);
    free(q);
    return E_INVALID_ARGUMENT;
}

void *ctFindFirstEx(void *h, const char *table, const char *filter, const char *cluster, void **obj, unsigned flags)
{
    struct find *f;
    int e;
    (void)flags;
    LOCK();
    if (obj) *obj = NULL;
    if (!open_client(h, &e)) DONE(NULL, e);
    if (!table) DONE(NULL, E_INVALID_ARGUMENT);
    f = alloc(sizeof *f);
    if ((e = run_query(f, table, filter, cluster))) {
        free(f->rows);
        free(f);
        DONE(NULL, e);
    }
    f->db = db;
    db->refs++;
    add_handle(&f->obj, H_OBJECT);
    if (obj) *obj = &f->obj;
    DONE(add_handle(&f->h, H_FIND), 0);
}

void *ctFindFirst(void *h, const char *table, const char *filter, void **obj, unsigned flags)
{
    return ctFindFirstEx(h, table, filter, NULL, obj, flags);
}

BOOL ctFindNext(void *hf, void **obj)
{
    struct find *f;
    LOCK();
    if (obj) *obj = NULL;
    if (!(f = handle(hf, H_FIND))) DONE(0, E_BAD_HANDLE);
    if (f->pos + 1 >= f->n) {
        f->pos = f->n;
        DONE(0, E_OBJECT_NOT_FOUND);
    }
    f->pos++;
    if (obj) *obj = &f->obj;
    DONE(1, 0);
}

BOOL ctFindClose(void *hf)
{
    struct find *f;
    LOCK();
    if (!(f = handle(hf, H_FIND))) DONE(0, E_BAD_HANDLE);
    drop_handle(&f->h);
    drop_handle(&f->obj);
    db_release(f->db);
    free(f->rows);
    free(f);
    DONE(1, 0);
}

/* The field is always handed back as text; the type argument is not looked at. */
BOOL ctGetProperty(void *obj, const char *name, char *data, int len, unsigned *result_len, unsigned type)
{
    struct hdr *o;
    struct find *f;
    const char *v;
    int e;
    (void)type;
    LOCK();
    if (!(o = handle(obj, H_OBJECT))) DONE(0, E_BAD_HANDLE);
    f = (struct find *)((char *)o - offsetof(struct find, obj));
    if (f->pos >= f->n) DONE(0, E_OBJECT_NOT_FOUND);
    if (!name) DONE(0, E_INVALID_ARGUMENT);
    if (!(v = get(f->rows[f->pos], name))) DONE(0, E_PROPERTY_DOES_NOT_EXIST);
    if (result_len) *result_len = (unsigned)strlen(v);
    e = copy_out(data, len, v);
    DONE(!e, e);
}

/* ---- tags ---- */

static struct row *find_tag(const char *name)
{
    for (int i = 0; db && name && i < db->n; i++)
        if (db->rows[i].kind == K_TAG && name_matches(name, &db->rows[i])) return &db->rows[i];
    return NULL;
}

/* items (CT_TAGVALUE_ITEMS) is left untouched. */
BOOL ctTagReadEx(void *h, const char *tag, char *buf, int len, void *items)
{
    struct row *r;
    const char *v;
    int e;
    (void)items;
    LOCK();
    if (!open_client(h, &e)) DONE(0, e);
    if (!(r = find_tag(tag))) DONE(0, tag ? E_TAG_NOT_FOUND : E_INVALID_ARGUMENT);
    e = copy_out(buf, len, (v = get(r, "Value")) ? v : "");
    DONE(!e, e);
}

BOOL ctTagWrite(void *h, const char *tag, const char *value)
{
    struct row *r;
    int e;
    LOCK();
    if (!open_client(h, &e)) DONE(0, e);
    if (!(r = find_tag(tag))) DONE(0, tag ? E_TAG_NOT_FOUND : E_INVALID_ARGUMENT);
    set(r, "Value", value);
    DONE(1, 0);
}

/* ---- lists ---- */

/* Takes the tag's current properties; a change marks the item as a pending event. */
static void item_refresh(struct item *it)
{
    struct row *r = find_tag(it->tag);
    const char *v;
    it->missing = !r;
    for (int i = 1; r && i < NPROPS; i++) {
        v = get(r, prop_names[i]);
        if (!v) v = "";
        if (!it->prop[i] || strcmp(it->prop[i], v)) {
            free(it->prop[i]);
            it->prop[i] = dup(v);
            it->pending = 1;
        }
    }
}

static void list_refresh(struct list *l)
{
    db_refresh();
    for (int i = 0; i < l->n; i++) item_refresh(l->items[i]);
}

static void item_free(struct item *it)
{
    drop_handle(&it->h);
    for (int i = 0; i < NPROPS; i++) free(it->prop[i]);
    free(it->tag);
    free(it);
}

void *ctListNew(void *h, unsigned mode)
{
    int e;
    (void)mode;
    LOCK();
    if (!open_client(h, &e)) DONE(NULL, e);
    DONE(add_handle(alloc(sizeof(struct list)), H_LIST), 0);
}

BOOL ctListFree(void *hl)
{
    struct list *l;
    LOCK();
    if (!(l = handle(hl, H_LIST))) DONE(0, E_BAD_HANDLE);
    for (int i = 0; i < l->n; i++) item_free(l->items[i]);
    drop_handle(&l->h);
    free(l->items);
    free(l);
    DONE(1, 0);
}

/* raw, poll period and deadband are ignored; an unknown tag fails with TagNotFound. */
void *ctListAddEx(void *hl, const char *tag, BOOL raw, unsigned poll_ms, double deadband)
{
    struct list *l;
    struct item *it;
    (void)raw; (void)poll_ms; (void)deadband;
    LOCK();
    if (!(l = handle(hl, H_LIST))) DONE(NULL, E_BAD_HANDLE);
    if (!tag) DONE(NULL, E_INVALID_ARGUMENT);
    db_refresh();
    if (!find_tag(tag)) DONE(NULL, E_TAG_NOT_FOUND);
    it = alloc(sizeof *it);
    it->list = l;
    it->tag = dup(tag);
    item_refresh(it);
    l->items = realloc(l->items, (l->n + 1) * sizeof *l->items);
    if (!l->items) abort();
    l->items[l->n++] = it;
    DONE(add_handle(&it->h, H_ITEM), 0);
}

void *ctListAdd(void *hl, const char *tag)
{
    return ctListAddEx(hl, tag, 0, 0, -1);
}

BOOL ctListDelete(void *hi)
{
    struct item *it;
    struct list *l;
    LOCK();
    if (!(it = handle(hi, H_ITEM))) DONE(0, E_BAD_HANDLE);
    l = it->list;
    for (int i = 0; i < l->n; i++)
        if (l->items[i] == it) { l->items[i] = l->items[--l->n]; break; }
    item_free(it);
    DONE(1, 0);
}

BOOL ctListRead(void *hl, void *overlapped)
{
    struct list *l;
    (void)overlapped;
    LOCK();
    if (!(l = handle(hl, H_LIST))) DONE(0, E_BAD_HANDLE);
    list_refresh(l);
    DONE(1, 0);
}

/* Next item whose properties changed since it was last handed out (refreshing when none is
 * pending); NULL with errno 0 when drained. The mode is ignored. */
void *ctListEvent(void *hl, unsigned mode)
{
    struct list *l;
    (void)mode;
    LOCK();
    if (!(l = handle(hl, H_LIST))) DONE(NULL, E_BAD_HANDLE);
    for (int pass = 0; pass < 2; pass++) {
        for (int i = 0; i < l->n; i++)
            if (l->items[i]->pending) {
                l->items[i]->pending = 0;
                DONE(l->items[i], 0);
            }
        if (!pass) list_refresh(l);
    }
    DONE(NULL, 0);
}

BOOL ctListItem(void *hi, unsigned prop, char *buf, int len, unsigned mode)
{
    struct item *it;
    int e;
    (void)mode;
    LOCK();
    if (!(it = handle(hi, H_ITEM))) DONE(0, E_BAD_HANDLE);
    if (prop < 1 || prop >= NPROPS) DONE(0, E_PROPERTY_DOES_NOT_EXIST);
    if (it->missing) DONE(0, E_TAG_NOT_FOUND);
    e = copy_out(buf, len, it->prop[prop]);
    DONE(!e, e);
}

BOOL ctListData(void *hi, char *buf, int len, unsigned mode)
{
    return ctListItem(hi, 1, buf, len, mode);
}
