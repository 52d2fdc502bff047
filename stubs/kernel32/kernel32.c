/* Stands in for Windows kernel32's GetPrivateProfileString, which Mono lacks: the build compiles this file to
 * libkernel32.so beside 005's program, where Mono finds it for [DllImport("kernel32")].
 * Mono passes the strings as UTF-8 char* and a StringBuilder as a char buffer of the given size; the C# side
 * declares the return as long, hence int64_t. */
#define _GNU_SOURCE
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* Copies into value (malloc'd) the value of key in [section] of the INI file at path; 0 if the file, section or key is missing.
 * Names match without regard to case; lines starting with ';' are comments. */
static int lookup(const char *section, const char *key, const char *path, char **value)
{
    FILE *f = fopen(path, "r");
    char *line = NULL, *s, *eq;
    size_t cap = 0;
    int in_section = 0, found = 0;
    if (!f)
        return 0;
    while (!found && getline(&line, &cap, f) != -1) {
        s = trim(line);
        if (*s == '[') {
            char *close = strchr(s, ']');
            if (close) {
                *close = '\0';
                in_section = strcasecmp(trim(s + 1), section) == 0;
            }
        } else if (in_section && *s != ';' && (eq = strchr(s, '=')) != NULL) {
            *eq = '\0';
            if (strcasecmp(trim(s), key) == 0) {
                *value = strdup(trim(eq + 1));
                found = 1;
            }
        }
    }
    free(line);
    fclose(f);
    return found;
}

/* Writes the value (or defa) into buffer, cut to size - 1 bytes and ended by '\0'; returns the bytes written before the '\0'.
 * filePath's last '\\' (Program appends "\config.ini" to the program's folder) becomes '/'. */
int64_t GetPrivateProfileString(const char *section, const char *key, const char *defa, char *buffer, int32_t size,
                                const char *filePath)
{
    char *path = strdup(filePath), *slash, *value = NULL;
    const char *text = defa;
    size_t n;
    if ((slash = strrchr(path, '\\')) != NULL)
        *slash = '/';
    if (lookup(section, key, path, &value))
        text = value;
    n = strlen(text);
    if (n > (size_t)size - 1)
        n = (size_t)size - 1;
    memcpy(buffer, text, n);
    buffer[n] = '\0';
    free(value);
    free(path);
    return (int64_t)n;
}
