/* Stand-in for the two KERNEL32 calls the module's start makes: EncodePointer and DecodePointer.
   Windows hides a pointer by mixing it with a secret of the process; here the secret is made
   once when the library loads, and decoding undoes encoding. Mapped by Module1.dll.config. */
#include <stdint.h>
#include <time.h>
#include <unistd.h>

static uintptr_t secret;

__attribute__((constructor)) static void make_secret(void)
{
    secret = ((uintptr_t)time(NULL) * 2654435761u) ^ ((uintptr_t)getpid() << 17) ^ (uintptr_t)&secret;
}

void *EncodePointer(void *ptr) { return (void *)((uintptr_t)ptr ^ secret); }

void *DecodePointer(void *ptr) { return (void *)((uintptr_t)ptr ^ secret); }
