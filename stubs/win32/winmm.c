/*
 * Stand-in for the Windows DLL winmm.dll: only the functions that this project calls.
 *
 * There is no audio device: PlaySoundA checks that the sound is a RIFF/WAVE file (or, with SND_MEMORY,
 * image) and answers as Windows would, without sound. A sound that cannot be played is replaced by the
 * default sound (so TRUE) unless SND_NODEFAULT is given.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SND_NODEFAULT 0x0002
#define SND_MEMORY 0x0004
#define SND_PURGE 0x0040

static int is_wave(const unsigned char *h)
{
	return memcmp(h, "RIFF", 4) == 0 && memcmp(h + 8, "WAVE", 4) == 0;
}

int PlaySoundA(const char *sound, void *module, uint32_t flags)
{
	unsigned char head[12];
	char *path, *q;
	FILE *f;
	int ok = 0;
	if (sound == NULL || (flags & SND_PURGE))
		return 1; /* stops the sound that is playing: none */
	if (flags & SND_MEMORY)
		ok = is_wave((const unsigned char *)sound);
	else {
		path = strdup(sound); /* a Windows path names the same file here with '/' for '\' */
		for (q = path; *q; q++)
			if (*q == '\\')
				*q = '/';
		f = fopen(path, "rb");
		ok = f != NULL && fread(head, 1, sizeof head, f) == sizeof head && is_wave(head);
		if (f != NULL)
			fclose(f);
		free(path);
	}
	return ok || !(flags & SND_NODEFAULT);
}
