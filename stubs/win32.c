/*
 * Stand-in for the Windows host (kernel32, user32) on Linux under Mono.
 *
 * The program calls Windows through P/Invoke declarations; App.config maps those DLL names to
 * this library with <dllmap> (ignored on Windows). It exports only the functions the
 * declarations call. Private profile (INI) files, disk space, named shared memory, global atoms
 * and registered message ids do their real work here. Window messaging has no counterpart: this
 * answers as a desktop where no other Windows program runs (FindWindow finds nothing, SendMessage
 * and PostMessage deliver nothing).
 */
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <unistd.h>

#define ERROR_INVALID_WINDOW_HANDLE 1400
#define HWND_BROADCAST ((intptr_t)0xffff)

/* ---- private profile files ---- */

static char *trim(char *s)
{
	char *e;
	while (isspace((unsigned char)*s)) s++;
	e = s + strlen(s);
	while (e > s && isspace((unsigned char)e[-1])) *--e = '\0';
	return s;
}

/* Reads the file into lines; returns the count, or -1 when the file cannot be read. */
static int read_lines(const char *file, char ***lines)
{
	FILE *f = fopen(file, "r");
	char buf[4096];
	int n = 0, cap = 16;
	*lines = f ? malloc(cap * sizeof(char *)) : NULL;
	if (!f) return -1;
	while (fgets(buf, sizeof buf, f)) {
		buf[strcspn(buf, "\r\n")] = '\0';
		if (n == cap) *lines = realloc(*lines, (cap *= 2) * sizeof(char *));
		(*lines)[n++] = strdup(buf);
	}
	fclose(f);
	return n;
}

static void free_lines(char **lines, int n)
{
	while (n > 0) free(lines[--n]);
	free(lines);
}

/* Whether the line is "[section]" for this section (case-insensitive). */
static int is_section(const char *line, const char *section)
{
	char tmp[4096], *t, *end;
	snprintf(tmp, sizeof tmp, "%s", line);
	t = trim(tmp);
	if (*t != '[' || !(end = strchr(t, ']'))) return -1;
	*end = '\0';
	return strcasecmp(trim(t + 1), section) == 0;
}

/* The value of "key=value" when the line holds this key, or NULL. */
static const char *key_value(const char *line, const char *key, char *tmp, size_t size)
{
	char *eq;
	snprintf(tmp, size, "%s", line);
	if (!(eq = strchr(tmp, '='))) return NULL;
	*eq = '\0';
	if (strcasecmp(trim(tmp), key) != 0) return NULL;
	return trim(eq + 1);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
	char *ret, int size, const char *file)
{
	char **lines, tmp[4096];
	const char *value = NULL;
	int n = read_lines(file, &lines), i, in = 0, len;
	for (i = 0; i < n && !value; i++) {
		int s = is_section(lines[i], section);
		if (s >= 0) in = s;
		else if (in) value = key_value(lines[i], key, tmp, sizeof tmp);
	}
	if (!value) value = def ? def : "";
	len = size > 0 ? snprintf(ret, size, "%s", value) : 0;
	if (len >= size) len = size - 1;
	free_lines(lines, n < 0 ? 0 : n);
	return len < 0 ? 0 : len;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
	char **lines, tmp[4096];
	int n = read_lines(file, &lines), i, in = 0, target = -1, insert = -1;
	FILE *f;
	if (n < 0) n = 0;
	/* the key's line to replace, else the section's last line to insert after */
	for (i = 0; i < n && target < 0; i++) {
		int s = is_section(lines[i], section);
		if (s >= 0) {
			in = s;
			if (s) insert = i;
		}
		else if (in && key_value(lines[i], key, tmp, sizeof tmp)) target = i;
		else if (in && *trim(strcpy(tmp, lines[i]))) insert = i;
	}
	if (!(f = fopen(file, "w"))) {
		free_lines(lines, n);
		return 0;
	}
	for (i = 0; i < n; i++) {
		if (i == target) fprintf(f, "%s=%s\r\n", key, value);
		else fprintf(f, "%s\r\n", lines[i]);
		if (target < 0 && i == insert) fprintf(f, "%s=%s\r\n", key, value);
	}
	if (target < 0 && insert < 0) fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, value);
	free_lines(lines, n);
	return fclose(f) == 0;
}

/* ---- disk space ---- */

int GetDiskFreeSpaceEx(const char *dir, uint64_t *available, uint64_t *total, uint64_t *totalFree)
{
	struct statvfs st;
	if (statvfs(dir, &st) != 0) return 0;
	if (available) *available = (uint64_t)st.f_bavail * st.f_frsize;
	if (total) *total = (uint64_t)st.f_blocks * st.f_frsize;
	if (totalFree) *totalFree = (uint64_t)st.f_bfree * st.f_frsize;
	return 1;
}

/* ---- named shared memory (file mappings) ---- */

struct mapping {
	int fd;
	size_t size;
	int created;
	char name[256];
};

struct view {
	void *addr;
	size_t size;
	struct view *next;
};

static struct view *views;

static void shm_name(char *out, size_t size, const char *name)
{
	char *p;
	snprintf(out, size, "/kki-%s", name);
	for (p = out + 1; *p; p++) if (*p == '/') *p = '_';
}

static struct mapping *open_mapping(const char *name, int flags, size_t size)
{
	struct mapping *m = calloc(1, sizeof *m);
	struct stat st;
	shm_name(m->name, sizeof m->name, name ? name : "");
	m->fd = shm_open(m->name, flags, 0600);
	if (m->fd < 0 && (flags & O_EXCL) && errno == EEXIST)
		m->fd = shm_open(m->name, O_RDWR, 0600);
	else if (m->fd >= 0 && (flags & O_CREAT)) {
		m->created = 1;
		if (ftruncate(m->fd, size) != 0) { close(m->fd); m->fd = -1; }
	}
	if (m->fd < 0 || fstat(m->fd, &st) != 0) {
		int e = errno;
		if (m->fd >= 0) close(m->fd);
		free(m);
		errno = e;
		return NULL;
	}
	m->size = st.st_size;
	return m;
}

void *CreateFileMapping(intptr_t file, void *security, uint32_t protect, uint32_t sizeHigh, uint32_t sizeLow, const char *name)
{
	return open_mapping(name, O_RDWR | O_CREAT | O_EXCL, ((size_t)sizeHigh << 32) | sizeLow);
}

void *OpenFileMapping(uint32_t access, int inherit, const char *name)
{
	return open_mapping(name, O_RDWR, 0);
}

void *MapViewOfFile(struct mapping *m, uint32_t access, uint32_t offsetHigh, uint32_t offsetLow, size_t bytes)
{
	struct view *v;
	void *addr;
	if (!m) { errno = EBADF; return NULL; }
	addr = mmap(NULL, m->size, PROT_READ | PROT_WRITE, MAP_SHARED, m->fd, 0);
	if (addr == MAP_FAILED) return NULL;
	v = malloc(sizeof *v);
	v->addr = addr;
	v->size = m->size;
	v->next = views;
	views = v;
	return addr;
}

int UnmapViewOfFile(void *addr)
{
	struct view **p, *v;
	for (p = &views; (v = *p); p = &v->next) {
		if (v->addr == addr) {
			*p = v->next;
			munmap(v->addr, v->size);
			free(v);
			return 1;
		}
	}
	errno = EINVAL;
	return 0;
}

/* The mapping goes away with the handle that created it, as a Windows mapping object does with
 * its last handle in the messaging this program does. */
int CloseHandle(struct mapping *m)
{
	if (!m) { errno = EBADF; return 0; }
	close(m->fd);
	if (m->created) shm_unlink(m->name);
	free(m);
	return 1;
}

/* ---- global atoms and registered window messages: names in a table, ids from 0xC000 ---- */

#define MAX_NAMES 0x3FFF

struct names {
	char *name[MAX_NAMES];
	int refs[MAX_NAMES];
};

static struct names atoms, messages;

static int find_name(struct names *t, const char *name)
{
	int i;
	for (i = 0; i < MAX_NAMES; i++)
		if (t->name[i] && strcasecmp(t->name[i], name) == 0) return i;
	return -1;
}

static unsigned short add_name(struct names *t, const char *name)
{
	int i = find_name(t, name);
	if (i < 0) {
		for (i = 0; i < MAX_NAMES && t->name[i]; i++) {}
		if (i == MAX_NAMES) { errno = ENOSPC; return 0; }
		t->name[i] = strdup(name);
	}
	t->refs[i]++;
	return (unsigned short)(0xC000 + i);
}

unsigned short GlobalAddAtom(const char *name)
{
	return add_name(&atoms, name);
}

unsigned int GlobalGetAtomName(unsigned short atom, char *buf, int size)
{
	int i = atom - 0xC000, len;
	if (atom < 0xC000 || i >= MAX_NAMES || !atoms.name[i] || size <= 0) { errno = EINVAL; return 0; }
	len = snprintf(buf, size, "%s", atoms.name[i]);
	return len >= size ? size - 1 : len;
}

/* 0 on success, the atom when it was not deleted. */
unsigned short GlobalDeleteAtom(unsigned short atom)
{
	int i = atom - 0xC000;
	if (atom < 0xC000 || i >= MAX_NAMES || !atoms.name[i]) { errno = EINVAL; return atom; }
	if (--atoms.refs[i] == 0) {
		free(atoms.name[i]);
		atoms.name[i] = NULL;
	}
	return 0;
}

unsigned int RegisterWindowMessage(const char *name)
{
	return add_name(&messages, name);
}

/* ---- windows: none of another program is here ---- */

intptr_t FindWindow(const char *className, const char *windowName)
{
	return 0;
}

intptr_t SendMessage(intptr_t hwnd, unsigned int msg, intptr_t wParam, intptr_t lParam)
{
	if (hwnd != HWND_BROADCAST) errno = ERROR_INVALID_WINDOW_HANDLE;
	return 0;
}

int PostMessage(intptr_t hwnd, unsigned int msg, intptr_t wParam, intptr_t lParam)
{
	if (hwnd == HWND_BROADCAST) return 1;
	errno = ERROR_INVALID_WINDOW_HANDLE;
	return 0;
}
