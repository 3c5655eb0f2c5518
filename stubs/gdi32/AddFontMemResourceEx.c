/* Stand-in for Windows gdi32's AddFontMemResourceEx, which Mono's libgdiplus lacks: the
   fonts already reach GDI+ through PrivateFontCollection, so this only reports one font added. */
#include <stdint.h>

void *AddFontMemResourceEx(void *font, uint32_t length, void *reserved, uint32_t *count)
{
	if (count) *count = 1;
	return font;
}
