/*
 * Stand-in for the system's mail program (MAPI32.DLL), which Linux lacks: not the real Simple MAPI.
 * Mono loads it for [DllImport("MAPI32.DLL")] as libMAPI32.DLL.so. MAPISendMail writes the message
 * it is handed (recipients, subject, body, attachments) to the file that MAPI_STUB_OUT names,
 * or to standard output, and answers success.
 * Build: gcc -shared -fPIC -o stubs/libMAPI32.DLL.so stubs/mapi32.c
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef struct
{
    uint32_t reserved;
    uint32_t recipClass;
    char *name;
    char *address;
    uint32_t eIDSize;
    void *entryID;
} MapiRecipDesc;

typedef struct
{
    uint32_t reserved;
    uint32_t flags;
    uint32_t position;
    char *pathName;
    char *fileName;
    void *fileType;
} MapiFileDesc;

typedef struct
{
    uint32_t reserved;
    char *subject;
    char *noteText;
    char *messageType;
    char *dateReceived;
    char *conversationID;
    uint32_t flags;
    MapiRecipDesc *originator;
    uint32_t recipCount;
    MapiRecipDesc *recips;
    uint32_t fileCount;
    MapiFileDesc *files;
} MapiMessage;

#define SUCCESS_SUCCESS 0
#define MAPI_E_FAILURE 2

static const char *text(const char *value)
{
    return value ? value : "";
}

uint32_t MAPISendMail(uintptr_t session, uintptr_t uiParam, MapiMessage *message, uint32_t flags, uint32_t reserved)
{
    const char *outName = getenv("MAPI_STUB_OUT");
    FILE *out = outName ? fopen(outName, "a") : stdout;
    if (!out)
    {
        return MAPI_E_FAILURE;
    }
    fprintf(out, "Flags: 0x%x\n", flags);
    for (uint32_t i = 0; i < message->recipCount; i++)
    {
        fprintf(out, "To: %s <%s>\n", text(message->recips[i].name), text(message->recips[i].address));
    }
    fprintf(out, "Subject: %s\n", text(message->subject));
    for (uint32_t i = 0; i < message->fileCount; i++)
    {
        fprintf(out, "Attachment: %s (%s)\n", text(message->files[i].pathName), text(message->files[i].fileName));
    }
    fprintf(out, "\n%s\n.\n", text(message->noteText));
    if (out != stdout)
    {
        fclose(out);
    }
    else
    {
        fflush(out);
    }
    return SUCCESS_SUCCESS;
}
