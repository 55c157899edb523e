/*
 * Stand-in for the Windows IME library imm32.dll, built as libimm32.so for Mono. It exports
 * the functions that VirtualTextBox calls, with the Windows API's behaviour, over one input
 * context. It is no IME: what an IME would hold (the composition strings, attributes and clause
 * offsets, the result string, the candidates) is only what a caller gives it through
 * ImmStubSetCompositionString and ImmStubSetCandidateList (tests and run drivers).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define SLOTS 16

/* One buffer a GCS_ index (each is a single bit), and the candidate list's bytes. */
static struct { int index; int length; unsigned char *bytes; } composition[SLOTS];
static unsigned char *candidates;
static int candidates_length;
static int conversion_mode;
static int sentence_mode;
static int context = 1;

static void keep(unsigned char **bytes, int *length, const void *from, int count)
{
    free(*bytes);
    *bytes = count > 0 ? malloc(count) : NULL;
    if (count > 0)
        memcpy(*bytes, from, count);
    *length = count > 0 ? count : 0;
}

/* The Windows answer to a query: a zero-length buffer gets the byte count, any other the bytes. */
static int answer(const unsigned char *bytes, int length, void *buffer, int buffer_length)
{
    if (buffer_length == 0)
        return length;
    if (buffer_length < length)
        length = buffer_length;
    memcpy(buffer, bytes, length);
    return length;
}

void *ImmGetContext(void *window)
{
    return &context;
}

int ImmReleaseContext(void *window, void *imc)
{
    return 1;
}

int ImmGetConversionStatus(void *imc, int *conversion, int *sentence)
{
    if (conversion)
        *conversion = conversion_mode;
    if (sentence)
        *sentence = sentence_mode;
    return 1;
}

int ImmSetConversionStatus(void *imc, int conversion, int sentence)
{
    conversion_mode = conversion;
    sentence_mode = sentence;
    return 1;
}

int ImmGetCompositionString(void *imc, int index, void *buffer, int buffer_length)
{
    for (int i = 0; i < SLOTS; i++)
        if (composition[i].index == index && composition[i].length > 0)
            return answer(composition[i].bytes, composition[i].length, buffer, buffer_length);
    return 0;
}

int ImmGetCandidateList(void *imc, int index, void *buffer, int buffer_length)
{
    return answer(candidates, candidates_length, buffer, buffer_length);
}

void *ImmAssociateContextEx(void *window, void *imc, unsigned int flags)
{
    return (void *)1;
}

/* Sets (or, with length 0, clears) what ImmGetCompositionString answers for a GCS_ index. */
void ImmStubSetCompositionString(int index, const void *bytes, int length)
{
    int slot = 0;
    while (index >> (slot + 1) && slot < SLOTS - 1)
        slot++;
    composition[slot].index = index;
    keep(&composition[slot].bytes, &composition[slot].length, bytes, length);
}

/*
 * Sets the candidate list from count NUL-terminated strings laid one after another, laid out
 * as a CANDIDATELIST: dwSize, dwStyle, dwCount, dwSelection, dwPageStart, dwPageSize,
 * dwOffset[count], then the strings. A count of 0 clears it.
 */
void ImmStubSetCandidateList(const char *strings, int count, int selection, int page_start, int page_size)
{
    int header = (6 + count) * 4;
    int text = 0;
    for (int i = 0; i < count; i++)
        text += strlen(strings + text) + 1;

    uint32_t *list = calloc(1, header + text);
    list[0] = header + text;
    list[1] = 1; /* IME_CAND_READ */
    list[2] = count;
    list[3] = selection;
    list[4] = page_start;
    list[5] = page_size;
    for (int i = 0, offset = 0; i < count; i++)
    {
        list[6 + i] = header + offset;
        offset += strlen(strings + offset) + 1;
    }
    memcpy((char *)list + header, strings, text);

    keep(&candidates, &candidates_length, list, count > 0 ? header + text : 0);
    free(list);
}
