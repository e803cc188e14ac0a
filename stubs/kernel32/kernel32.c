/*
 * 替身：Windows kernel32的GetPrivateProfileString，供wx.aspx.cs在Mono下读取INI文件。
 * start.sh将其编译为libkernel32.so并放在fastcgi-mono-server4的LD_LIBRARY_PATH上。
 * 取[section]中key的值，缺少时取def，截到size-1个字符写入retVal，返回写入的字符数。
 */
#include <stdio.h>
#include <string.h>
#include <strings.h>

/* 去掉首尾空白 */
static char *trim(char *s)
{
    char *end;
    while (*s == ' ' || *s == '\t')
        s++;
    end = s + strlen(s);
    while (end > s && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r' || end[-1] == '\n'))
        *--end = '\0';
    return s;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *retVal, int size, const char *filePath)
{
    char path[4096], line[1024], *p, *name, *eq;
    const char *value = def;
    int inSection = 0, n;
    FILE *f;

    /* 路径按Windows写法传入，'\'当作'/' */
    snprintf(path, sizeof path, "%s", filePath);
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f)) {
        name = trim(line);
        if (*name == '[') {
            p = strchr(name, ']');
            if (p)
                *p = '\0';
            inSection = strcasecmp(name + 1, section) == 0;
        } else if (inSection && (eq = strchr(name, '=')) != NULL) {
            *eq = '\0';
            if (strcasecmp(trim(name), key) == 0) {
                value = trim(eq + 1);
                break;
            }
        }
    }
    n = strlen(value);
    if (n > size - 1)
        n = size - 1;
    memcpy(retVal, value, n);
    retVal[n] = '\0';
    if (f)
        fclose(f);
    return n;
}
