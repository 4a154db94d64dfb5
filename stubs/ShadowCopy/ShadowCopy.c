/*
 * Stand-in for the Volume Shadow Copy wrappers TorviNix.ShadowCopy_XP.dll, TorviNix.ShadowCopy_2003.dll
 * and TorviNix.ShadowCopy_2003_64.dll (Windows only), which the service calls through
 * Fenriro.Common/src/WhShadowCopy_*.cs. Fenriro.Common.dll.config maps all three names to this
 * library for Mono. Linux has no Volume Shadow Copy here: the "shadow copy" of a source is the
 * source itself, so a backup reads the live files.
 */
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* One shadow copy set: the roots of the sources it was made for. */
struct shadow_set
{
	char *root[3];
	unsigned long id;
};

static struct shadow_set *current;
static unsigned long last_id;

/* The service keeps a root only up to its last backslash, so each root ends with one. */
static char *shadow_root(const char *source)
{
	size_t n = strlen(source);
	char *root = malloc(n + 2);

	memcpy(root, source, n + 1);
	if (source[n - 1] != '\\')
	{
		root[n] = '\\';
		root[n + 1] = '\0';
	}
	return root;
}

/* Returns 0, or the errno of a source that this machine does not have, with no set made; empty
   sources are unused. The sets made earlier stay with whoever holds them until FinalCleanup. */
int MakeShadowCopy(const char *source1, const char *source2, const char *source3, const char *debug_file, void *provider)
{
	const char *source[3] = { source1, source2, source3 };
	struct stat st;
	int i;

	current = NULL;
	for (i = 0; i < 3; i++)
	{
		if (source[i] != NULL && source[i][0] != '\0' && stat(source[i], &st) != 0)
			return errno;
	}
	current = calloc(1, sizeof *current);
	current->id = ++last_id;
	for (i = 0; i < 3; i++)
	{
		if (source[i] != NULL && source[i][0] != '\0')
			current->root[i] = shadow_root(source[i]);
	}
	return 0;
}

void *GetPointerBackupComponents(void)
{
	return current;
}

void *GetSnapshotSetId(void)
{
	return current == NULL ? NULL : &current->id;
}

/* The root the last set holds for the source at that position, or NULL. */
const char *GetSource(int position)
{
	if (current == NULL || position < 0 || position > 2)
		return NULL;
	return current->root[position];
}

/* Releases the set that GetPointerBackupComponents handed out. */
int FinalCleanup(int abnormal_abort, int snapshot_created, void *backup_components, void *snapshot_set_id)
{
	struct shadow_set *set = backup_components;
	int i;

	if (set == NULL)
		return 0;
	for (i = 0; i < 3; i++)
		free(set->root[i]);
	if (set == current)
		current = NULL;
	free(set);
	return 0;
}
