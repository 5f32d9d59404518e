/*
 * Stand-in for the CAD host's C-Hook library, which reads and writes machine and control
 * definitions inside the host. Here a definition is a text file: a machine definition holds
 * the MachineData XML itself. Built by the tests project with gcc into its output folder.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define HOOK_NO_ERRORS 3
#define HOOK_INPUT_FILE_NOT_FOUND 1
#define HOOK_READ_ERROR -1

/* Reads a whole file into a new buffer ending in a zero byte; NULL when it cannot be read. */
static char *read_file(const char *name, long *length)
{
    FILE *file = fopen(name, "rb");
    char *text = NULL;
    if (file != NULL && fseek(file, 0, SEEK_END) == 0 && (*length = ftell(file)) >= 0 &&
        fseek(file, 0, SEEK_SET) == 0 && (text = malloc(*length + 1)) != NULL)
    {
        if (fread(text, 1, *length, file) != (size_t)*length)
        {
            free(text);
            text = NULL;
        }
        else
        {
            text[*length] = '\0';
        }
    }
    if (file != NULL)
    {
        fclose(file);
    }
    return text;
}

static int write_file(const char *name, const char *text, long length)
{
    FILE *file = fopen(name, "wb");
    int written = file != NULL && fwrite(text, 1, length, file) == (size_t)length;
    if (file != NULL && fclose(file) != 0)
    {
        written = 0;
    }
    return written;
}

/* Copies the machine definition to xmlFilename and fills ctrlFilename with the path in
   <ControlFile><File>; returns 3 when that control definition exists, else 1. */
int GetMachineAndControlFileData(const char *machFilename, const char *xmlFilename, char *ctrlFilename, int size)
{
    long length;
    char *text = read_file(machFilename, &length);
    char *start = text == NULL ? NULL : strstr(text, "<ControlFile>");
    char *end;
    int code = HOOK_READ_ERROR;
    if (start != NULL && (start = strstr(start, "<File>")) != NULL && (end = strstr(start, "</File>")) != NULL &&
        size > 0 && write_file(xmlFilename, text, length))
    {
        start += strlen("<File>");
        snprintf(ctrlFilename, size, "%.*s", (int)(end - start), start);
        FILE *control = fopen(ctrlFilename, "rb");
        code = control != NULL ? HOOK_NO_ERRORS : HOOK_INPUT_FILE_NOT_FOUND;
        if (control != NULL)
        {
            fclose(control);
        }
    }
    free(text);
    return code;
}

/* Replaces every occurrence of oldFile with newFile in definitionFile; entId is not needed by
   the text files of this stand-in. */
int UpdateFileReference(const char *definitionFile, int entId, const char *oldFile, const char *newFile)
{
    long length;
    char *text = read_file(definitionFile, &length);
    size_t oldLength = strlen(oldFile), newLength = strlen(newFile);
    int code = HOOK_READ_ERROR;
    (void)entId;
    if (text != NULL && oldLength > 0)
    {
        long count = 0;
        for (char *found = strstr(text, oldFile); found != NULL; found = strstr(found + oldLength, oldFile))
        {
            count++;
        }
        char *updated = malloc(length + count * newLength + 1);
        char *out = updated, *in = text, *found;
        if (updated != NULL)
        {
            while ((found = strstr(in, oldFile)) != NULL)
            {
                memcpy(out, in, found - in);
                out += found - in;
                memcpy(out, newFile, newLength);
                out += newLength;
                in = found + oldLength;
            }
            strcpy(out, in);
            out += strlen(in);
            code = write_file(definitionFile, updated, out - updated) ? HOOK_NO_ERRORS : HOOK_READ_ERROR;
            free(updated);
        }
    }
    free(text);
    return code;
}
