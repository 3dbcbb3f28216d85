/* Stand-in for the C++ runtime (msvcr80.dll): operator new and delete, as PalNet calls them
   (Module.@new and Module.delete). PalNet keeps pointers in 32-bit ints, so new hands out
   memory from one region mapped below 2 GB, first fit, and delete gives the block back. */
#define _GNU_SOURCE
#include <stddef.h>
#include <stdint.h>
#include <sys/mman.h>

#define REGION ((char *)0x10000000)
#define REGION_SIZE ((size_t)256 << 20)

typedef struct block { uint64_t size; uint64_t used; } block; /* size counts the header */

static char *top; /* the end of the blocks made so far */

void *new(uint32_t size)
{
    uint64_t need = (size + sizeof(block) + 15) & ~(uint64_t)15;
    if (!top) {
        if (mmap(REGION, REGION_SIZE, PROT_READ | PROT_WRITE,
                 MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE | MAP_FIXED_NOREPLACE, -1, 0) != REGION)
            return NULL;
        top = REGION;
    }
    for (char *p = REGION; p < top; p += ((block *)p)->size) {
        block *b = (block *)p;
        if (b->used)
            continue;
        while (p + b->size < top && !((block *)(p + b->size))->used)
            b->size += ((block *)(p + b->size))->size;
        if (b->size < need)
            continue;
        if (b->size - need >= 2 * sizeof(block)) {
            block *rest = (block *)(p + need);
            rest->size = b->size - need;
            rest->used = 0;
            b->size = need;
        }
        b->used = 1;
        return b + 1;
    }
    if (need > (uint64_t)(REGION + REGION_SIZE - top))
        return NULL;
    block *b = (block *)top;
    b->size = need;
    b->used = 1;
    top += need;
    return b + 1;
}

void delete(void *pointer)
{
    if (pointer)
        ((block *)pointer - 1)->used = 0;
}
