/* Stand-in for Windows gdi32's AddFontMemResourceEx, which Mono's libgdiplus lacks: as on Windows,
   the font becomes usable by its name in this process (a copy of it is handed to fontconfig). */
#include <dlfcn.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>

void *AddFontMemResourceEx(void *font, uint32_t length, void *reserved, uint32_t *count)
{
	char path[64];
	void *fc = dlopen("libfontconfig.so.1", RTLD_LAZY);
	int (*add)(void *, const char *) = fc ? (int (*)(void *, const char *))dlsym(fc, "FcConfigAppFontAddFile") : NULL;
	if (!add) return NULL;
	snprintf(path, sizeof path, "/tmp/skypath-font-%u.ttf", length);
	int fd = open(path, O_WRONLY | O_CREAT | O_TRUNC, 0644);
	if (fd < 0) return NULL;
	int written = write(fd, font, length) == (ssize_t)length;
	close(fd);
	if (!written || !add(NULL, path)) return NULL;
	if (count) *count = 1;
	return font;
}
