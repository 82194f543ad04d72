/* Stand-in for the Windows Netapi32 library (NetServerEnum / NetApiBufferFree), for Mono on Linux.
   There is no network browsing here: the enumeration reports this machine only, by its host name. */
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <stdint.h>

/* Matches the caller's SERVER_INFO_100: a platform id and a UTF-16 name pointer. */
typedef struct {
	int32_t platform_id;
	uint16_t *name;
} server_info_100;

#define PLATFORM_ID_NT 500

int NetServerEnum(const char *server_name, int level, void **buffer, int pref_max_len, int *entries_read,
		int *total_entries, int server_type, const char *domain, int *resume_handle)
{
	char host[256];
	size_t length, i;
	server_info_100 *info;
	(void)server_name; (void)pref_max_len; (void)server_type; (void)domain;

	if (level != 100 || buffer == NULL)
		return 87; /* ERROR_INVALID_PARAMETER */
	if (gethostname(host, sizeof(host)) != 0)
		return 2127; /* NERR_RemoteErr */
	host[sizeof(host) - 1] = '\0';
	length = strlen(host);

	/* One allocation holds the entry and its name, so NetApiBufferFree frees both. */
	info = malloc(sizeof(server_info_100) + (length + 1) * sizeof(uint16_t));
	if (info == NULL)
		return 8; /* ERROR_NOT_ENOUGH_MEMORY */
	info->platform_id = PLATFORM_ID_NT;
	info->name = (uint16_t *)(info + 1);
	for (i = 0; i <= length; i++)
		info->name[i] = (unsigned char)host[i];

	*buffer = info;
	if (entries_read) *entries_read = 1;
	if (total_entries) *total_entries = 1;
	if (resume_handle) *resume_handle = 0;
	return 0;
}

int NetApiBufferFree(void *buffer)
{
	free(buffer);
	return 0;
}
