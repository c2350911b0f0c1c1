/* Stand-in for the game's native library libCore: the Lua 5.1 C API comes from Debian's liblua5.1 (looked up
   through this library), this file adds gcore_*, luac, luaopen_protobuf_c, luaL_pushinteger32 and the LK packed
   file system. An LK pack is a folder holding data.lk (entries stored raw, one after another) and index.txt
   (one line per entry: key<TAB>offset<TAB>length). */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <lua.h>
#include <lauxlib.h>
#include <lualib.h>

static lua_State *gL;
static FILE *glog;
static int useLK;

static void lklog(const char *fmt, ...)
{
    va_list ap;
    if (!glog) return;
    va_start(ap, fmt);
    vfprintf(glog, fmt, ap);
    va_end(ap);
    fputc('\n', glog);
    fflush(glog);
}

/* Lua's print shares the console with the C# side: line-buffer it so both keep their order */
lua_State *gcore_get_lua(void *ctx) { if (!gL) { setvbuf(stdout, NULL, _IOLBF, 0); gL = luaL_newstate(); } return gL; }
void gcore_close(lua_State *L) { if (L) lua_close(L); if (L == gL) gL = NULL; }
void gcore_init_log(const char *path) { if (glog) fclose(glog); glog = fopen(path, "a"); }
void gcore_update(void *ctx) {}
int lua_setUseLKFile(int flag) { int old = useLK; useLK = flag; return old; }
void luaL_pushinteger32(lua_State *L, int n) { lua_pushinteger(L, n); }

/* The real pbc "protobuf.c" module is not available: this leaves an empty module table (also package.loaded). */
int luaopen_protobuf_c(lua_State *L)
{
    lua_newtable(L);
    lua_getglobal(L, "package");
    if (lua_istable(L, -1)) {
        lua_getfield(L, -1, "loaded");
        lua_pushvalue(L, -3);
        lua_setfield(L, -2, "protobuf.c");
        lua_pop(L, 1);
    }
    lua_pop(L, 1);
    return 1;
}

static int writer(lua_State *L, const void *p, size_t n, void *f) { return fwrite(p, 1, n, f) != n; }

/* strip: Lua 5.1's public lua_dump has no strip option, debug info is kept. */
int luac(const char *dst, const char *src, int strip)
{
    lua_State *L = luaL_newstate();
    FILE *f;
    int r = luaL_loadfile(L, src);
    if (r) lklog("luac %s: %s", src, lua_tostring(L, -1));
    else if (!(f = fopen(dst, "wb"))) r = -1;
    else { r = lua_dump(L, writer, f); if (fclose(f)) r = -1; }
    lua_close(L);
    return r;
}

/* ---- LK packs ---- */
typedef struct { char *key; long off; int len; int next; } Ent;   /* off < 0: deleted */
typedef struct Pack { char *dir, *base; Ent *e; int n, cap, *bk, nb, cur, dirty; struct Pack *nextAll; } Pack;   /* dirty: index not written */

static Pack *allPacks;          /* every pack opened, never freed: handles stay valid */
static Pack **ex; static int nex, capex;   /* LKFileEx search list, newest last */

static unsigned hs(const char *s) { unsigned h = 2166136261u; while (*s) h = (h ^ (unsigned char)*s++) * 16777619u; return h; }

static Ent *find(Pack *p, const char *k)
{
    int i;
    if (!p->nb) return NULL;
    for (i = p->bk[hs(k) & (p->nb - 1)]; i >= 0; i = p->e[i].next)
        if (!strcmp(p->e[i].key, k)) return &p->e[i];
    return NULL;
}

static Ent *get(Pack *p, const char *k) { Ent *x = find(p, k); return x && x->off >= 0 ? x : NULL; }

static void lnk(Pack *p, int i) { int h = hs(p->e[i].key) & (p->nb - 1); p->e[i].next = p->bk[h]; p->bk[h] = i; }

static void put(Pack *p, const char *k, long off, int len)
{
    Ent *x = find(p, k);
    int i;
    if (x) { x->off = off; x->len = len; return; }
    if (p->n == p->cap) {
        p->cap = p->cap ? p->cap * 2 : 64;
        p->e = realloc(p->e, p->cap * sizeof(Ent));
        p->nb = p->cap * 2;
        free(p->bk);
        p->bk = malloc(p->nb * sizeof(int));
        memset(p->bk, 0xff, p->nb * sizeof(int));
        for (i = 0; i < p->n; i++) lnk(p, i);
    }
    x = &p->e[p->n];
    x->key = strdup(k); x->off = off; x->len = len;
    lnk(p, p->n++);
}

static FILE *pfile(Pack *p, const char *name, const char *mode)
{
    char path[4096];
    snprintf(path, sizeof path, "%s/%s", p->dir, name);
    return fopen(path, mode);
}

static int readto(Pack *p, Ent *x, void *dst)
{
    FILE *f = pfile(p, "data.lk", "rb");
    int ok = f && !fseek(f, x->off, SEEK_SET) && fread(dst, 1, x->len, f) == (size_t)x->len;
    if (f) fclose(f);
    if (!ok) lklog("LKFile: cannot read %s from %s", x->key, p->dir);
    return ok;
}

static char *readent(Pack *p, Ent *x, int *len)
{
    char *b = malloc(x->len + 1);
    if (!readto(p, x, b)) { free(b); *len = 0; return NULL; }
    b[x->len] = 0;
    *len = x->len;
    return b;
}

static void mkdirs(const char *dir)
{
    char b[4096], *s;
    snprintf(b, sizeof b, "%s", dir);
    for (s = b + 1; *s; s++)
        if (*s == '/') { *s = 0; mkdir(b, 0755); *s = '/'; }
    mkdir(b, 0755);
}

void *LKFile_Init(const char *path)
{
    Pack *p;
    char line[8192], *t1, *t2;
    FILE *f;
    size_t l = strlen(path);
    while (l > 1 && path[l - 1] == '/') l--;
    for (p = allPacks; p; p = p->nextAll)
        if (strlen(p->dir) == l && !strncmp(p->dir, path, l)) return p;
    p = calloc(1, sizeof(Pack));
    p->dir = strndup(path, l);
    p->base = strrchr(p->dir, '/') ? strrchr(p->dir, '/') + 1 : p->dir;
    p->cur = -1;
    mkdirs(p->dir);
    if ((f = pfile(p, "index.txt", "r"))) {
        while (fgets(line, sizeof line, f)) {
            if (!(t2 = strrchr(line, '\t'))) continue;
            *t2 = 0;
            if (!(t1 = strrchr(line, '\t'))) continue;
            *t1 = 0;
            put(p, line, atol(t1 + 1), atoi(t2 + 1));
        }
        fclose(f);
    }
    p->nextAll = allPacks;
    allPacks = p;
    return p;
}

static void exRemove(Pack *p)
{
    int i, j;
    for (i = j = 0; i < nex; i++) if (ex[i] != p) ex[j++] = ex[i];
    nex = j;
}

int LKFile_Flush(Pack *p)
{
    char a[4096], b[4096];
    int i, ok;
    FILE *f = pfile(p, "index.txt.tmp", "w");
    if (!f) return 0;
    for (i = 0; i < p->n; i++)
        if (p->e[i].off >= 0) fprintf(f, "%s\t%ld\t%d\n", p->e[i].key, p->e[i].off, p->e[i].len);
    ok = !fclose(f);
    snprintf(a, sizeof a, "%s/index.txt.tmp", p->dir);
    snprintf(b, sizeof b, "%s/index.txt", p->dir);
    ok = ok && !rename(a, b);
    if (ok) p->dirty = 0;
    return ok;
}

/* closing a pack writes the index of what was put into it since the last flush */
void LKFile_UnInit(Pack *p) { if (p->dirty) LKFile_Flush(p); exRemove(p); }

int LKFile_PutData(Pack *p, const char *key, const void *data, int len)
{
    long off;
    int ok;
    FILE *f = pfile(p, "data.lk", "ab");
    if (!f) { lklog("LKFile: cannot write %s/data.lk", p->dir); return 0; }
    fseek(f, 0, SEEK_END);
    off = ftell(f);
    ok = fwrite(data, 1, len, f) == (size_t)len;
    ok = !fclose(f) && ok;
    if (ok) { put(p, key, off, len); p->dirty = 1; }
    return ok;
}

void LKFile_DeleteFile(Pack *p, const char *key) { Ent *x = find(p, key); if (x) { x->off = -1; p->dirty = 1; } }

void *LKFile_GetData(Pack *p, const char *key, int *len)
{
    Ent *x = get(p, key);
    *len = 0;
    return x ? readent(p, x, len) : NULL;
}

void LKFile_FreeData(Pack *p, void *data) { free(data); }

int LKFile_GetDataOffset(Pack *p, const char *key) { Ent *x = get(p, key); return x ? (int)x->off : -1; }

int LKFile_TryGet(Pack *p, const char *key, int *len)
{
    Ent *x = get(p, key);
    p->cur = x ? (int)(x - p->e) : -1;
    *len = x ? x->len : 0;
    return x != NULL;
}

int LKFile_FillData(Pack *p, void *dst) { return p->cur >= 0 && readto(p, &p->e[p->cur], dst); }

/* names of the live entries of packs[0..n) (a pack's entries hidden by an earlier pack are skipped),
   as one malloc'd block: char*[count] followed by the strings */
static char **list(Pack **packs, int n, int *count)
{
    int i, j, k, c = 0;
    size_t sz = 0;
    char **r = NULL, *s = NULL;
    for (k = 0; k < 2; k++) {
        for (i = 0; i < n; i++)
            for (j = 0; j < packs[i]->n; j++) {
                Ent *x = &packs[i]->e[j];
                int m, hidden = x->off < 0;
                for (m = 0; m < i && !hidden; m++) hidden = get(packs[m], x->key) != NULL;
                if (hidden) continue;
                if (k == 0) { c++; sz += strlen(x->key) + 1; }
                else { r[c++] = strcpy(s, x->key); s += strlen(s) + 1; }
            }
        if (k == 0) {
            *count = c;
            if (!c) return NULL;
            r = malloc(c * sizeof(char *) + sz);
            s = (char *)(r + c);
            c = 0;
        }
    }
    return r;
}

void *LKFile_GetFileList(Pack *p, int *n) { return list(&p, 1, n); }

/* ---- LKFileEx: packs searched newest first ---- */
int LKFileEx_Init(void) { return 1; }
int LKFileEx_UnInit(void) { while (nex) LKFile_UnInit(ex[nex - 1]); return 1; }

void *LKFileEx_AddFileSystem(const char *dir)
{
    Pack *p = LKFile_Init(dir);
    exRemove(p);
    if (nex == capex) ex = realloc(ex, (capex = capex ? capex * 2 : 8) * sizeof(Pack *));
    ex[nex++] = p;
    return p;
}

static Pack **newestFirst(void)
{
    static Pack **r; static int cap;
    int i;
    if (cap < nex) r = realloc(r, (cap = nex) * sizeof(Pack *));
    for (i = 0; i < nex; i++) r[i] = ex[nex - 1 - i];
    return r;
}

void *LKFileEx_GetFileList(int *n) { return list(newestFirst(), nex, n); }

void *LKFileEx_GetData(const char *key, int *len)
{
    int i;
    Ent *x;
    *len = 0;
    for (i = nex - 1; i >= 0; i--)
        if ((x = get(ex[i], key))) return readent(ex[i], x, len);
    return NULL;
}

void *LKFileEx_GetDataInPackage(const char *pkg, const char *key, int *len)
{
    int i;
    Ent *x;
    *len = 0;
    for (i = nex - 1; i >= 0; i--)
        if ((!strcmp(ex[i]->dir, pkg) || !strcmp(ex[i]->base, pkg)) && (x = get(ex[i], key)))
            return readent(ex[i], x, len);
    return NULL;
}

void LKFileEx_FreeData(void *data) { free(data); }

/* require "a.b" -> key "a/b.lua", or "<pack folder>/a/b.lua" (packs built from a folder keep its name) */
static int lk_loader(lua_State *L)
{
    const char *name = luaL_checkstring(L, 1), *key;
    int i, len;
    Ent *x;
    if (!useLK) return 0;
    luaL_gsub(L, name, ".", "/");
    lua_pushliteral(L, ".lua");
    lua_concat(L, 2);
    key = lua_tostring(L, -1);
    for (i = nex - 1; i >= 0; i--) {
        Pack *p = ex[i];
        if (!(x = get(p, key))) {
            lua_pushfstring(L, "%s/%s", p->base, key);
            x = get(p, lua_tostring(L, -1));
            lua_pop(L, 1);
        }
        if (x) {
            char *b = readent(p, x, &len);
            if (!b) return luaL_error(L, "error reading module '%s' from LK pack %s", name, p->dir);
            lua_pushfstring(L, "@%s", key);
            i = luaL_loadbuffer(L, b, len, lua_tostring(L, -1));
            free(b);
            if (i) luaL_error(L, "error loading module '%s' from LK pack %s:\n\t%s", name, p->dir, lua_tostring(L, -1));
            return 1;
        }
    }
    lua_pushfstring(L, "\n\tno LK entry '%s'", key);
    return 1;
}

/* puts the LK loader at package.loaders[2], leaves package.loaders on the stack */
void LKFile_Regist_Lua(lua_State *L)
{
    int i;
    lua_getglobal(L, "package");
    lua_getfield(L, -1, "loaders");
    lua_remove(L, -2);
    for (i = (int)lua_objlen(L, -1); i >= 2; i--) {
        lua_rawgeti(L, -1, i);
        lua_rawseti(L, -2, i + 1);
    }
    lua_pushcfunction(L, lk_loader);
    lua_rawseti(L, -2, 2);
}
