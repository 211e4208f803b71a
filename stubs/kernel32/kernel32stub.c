/*
 * Stand-in for the part of Windows' kernel32.dll that the platform API calls: QueryDosDevice
 * (W, A, and the undecorated name Mono looks up first for a CharSet.Ansi/Auto declaration) and
 * GetLastError. It answers from the "dosdevices" file of the stand-in tools' machine state
 * (lines "<name> <target>", e.g. "Volume{guid} \Device\HarddiskVolume3", "C: \Device\HarddiskVolume3"),
 * in the folder named by the environment variable WINTOOLS_STATE, else <folder of this library>/state.
 * Built by stubs/WinTools/WinTools.csproj: gcc -shared -fPIC -o ../bin/libkernel32stub.so kernel32stub.c
 * A Mono .dll.config maps kernel32.dll to it on non-Windows systems:
 *   <dllmap dll="kernel32.dll" target="<path>/libkernel32stub.so" os="!windows"/>
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INSUFFICIENT_BUFFER 122

static __thread uint32_t last_error;

uint32_t GetLastError(void)
{
	return last_error;
}

void SetLastError(uint32_t error)
{
	last_error = error;
}

static void state_file(char *path, size_t size)
{
	const char *folder = getenv("WINTOOLS_STATE");
	if (folder != NULL && folder[0] != '\0') {
		snprintf(path, size, "%s/dosdevices", folder);
		return;
	}
	Dl_info info;
	char library[4096] = ".";
	if (dladdr((void *)&state_file, &info) && info.dli_fname != NULL) {
		snprintf(library, sizeof library, "%s", info.dli_fname);
		char *slash = strrchr(library, '/');
		if (slash != NULL) *slash = '\0'; else strcpy(library, ".");
	}
	snprintf(path, size, "%s/state/dosdevices", library);
}

/*
 * Fills out (ASCII) with the target of name followed by a second NUL, or with every name when
 * name is NULL, as Windows does. Returns the characters stored including the NULs, 0 on failure
 * (last error ERROR_FILE_NOT_FOUND or ERROR_INSUFFICIENT_BUFFER).
 */
static uint32_t query(const char *name, char *out, uint32_t max)
{
	char path[4200], line[1024];
	state_file(path, sizeof path);
	FILE *file = fopen(path, "r");
	if (file == NULL) {
		last_error = ERROR_FILE_NOT_FOUND;
		return 0;
	}
	uint32_t used = 0;
	int found = 0;
	while (fgets(line, sizeof line, file) != NULL) {
		line[strcspn(line, "\r\n")] = '\0';
		char *space = strchr(line, ' ');
		if (space == NULL) continue;
		*space = '\0';
		const char *item;
		if (name == NULL) item = line;
		else if (strcasecmp(line, name) == 0) item = space + 1;
		else continue;
		size_t length = strlen(item);
		if (used + length + 2 > max) {
			fclose(file);
			last_error = ERROR_INSUFFICIENT_BUFFER;
			return 0;
		}
		memcpy(out + used, item, length + 1);
		used += length + 1;
		found = 1;
		if (name != NULL) break;
	}
	fclose(file);
	if (!found && name != NULL) {
		last_error = ERROR_FILE_NOT_FOUND;
		return 0;
	}
	if (used + 1 > max) {
		last_error = ERROR_INSUFFICIENT_BUFFER;
		return 0;
	}
	out[used++] = '\0';
	if (used == 1 && max >= 2) out[used++] = '\0';
	last_error = 0;
	return used;
}

uint32_t QueryDosDeviceA(const char *name, char *target, uint32_t max)
{
	return query(name, target, max);
}

uint32_t QueryDosDeviceW(const uint16_t *name, uint16_t *target, uint32_t max)
{
	char narrow[1024], *wide_out;
	size_t i = 0;
	if (name != NULL) {
		for (; name[i] != 0 && i + 1 < sizeof narrow; i++) narrow[i] = (char)name[i];
		narrow[i] = '\0';
	}
	wide_out = malloc(max > 0 ? max : 1);
	if (wide_out == NULL) return 0;
	uint32_t count = query(name == NULL ? NULL : narrow, wide_out, max);
	for (uint32_t j = 0; j < count; j++) target[j] = (uint16_t)(unsigned char)wide_out[j];
	free(wide_out);
	return count;
}

/*
 * The undecorated name, which Mono binds first for a declaration without ExactSpelling. Device
 * names are ASCII and at least two characters long, so a second byte of 0 means UTF-16 text
 * (CharSet.Unicode); otherwise the text is 8-bit (CharSet.Ansi/Auto on Mono: UTF-8).
 */
uint32_t QueryDosDevice(const void *name, void *target, uint32_t max)
{
	const unsigned char *bytes = name;
	if (bytes != NULL && bytes[0] != 0 && bytes[1] == 0)
		return QueryDosDeviceW(name, target, max);
	return QueryDosDeviceA(name, target, max);
}
