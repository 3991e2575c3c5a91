/* Stand-in for Windows' kernel32.dll, built into libkernel32.so beside the exe.
   GetPrivateProfileString reads the ini file for real: section and key case-insensitive, value
   trimmed, the default when missing, at most size - 1 characters copied, '\' as a separator. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *text)
{
    char *end;
    while (isspace((unsigned char)*text)) text++;
    end = text + strlen(text);
    while (end > text && isspace((unsigned char)end[-1])) *--end = '\0';
    return text;
}

int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue,
                            char *returned, int size, const char *fileName)
{
    char path[4096], line[4096], *text, *mark;
    const char *value = defaultValue ? defaultValue : "";
    int inSection = 0, length;
    FILE *file;

    snprintf(path, sizeof path, "%s", fileName);
    for (text = path; *text; text++) if (*text == '\\') *text = '/';
    file = fopen(path, "r");
    while (file && fgets(line, sizeof line, file)) {
        text = trim(line);
        if (*text == '[' && (mark = strchr(text, ']')) != NULL) {
            *mark = '\0';
            inSection = strcasecmp(trim(text + 1), section) == 0;
        } else if (inSection && (mark = strchr(text, '=')) != NULL) {
            *mark = '\0';
            if (strcasecmp(trim(text), key) == 0) { value = trim(mark + 1); break; }
        }
    }
    if (file) fclose(file);
    if (size <= 0) return 0;
    length = (int)strlen(value);
    if (length > size - 1) length = size - 1;
    memcpy(returned, value, length);
    returned[length] = '\0';
    return length;
}
