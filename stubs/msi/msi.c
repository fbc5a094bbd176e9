/* Stand-in for Windows Installer's msi.dll (MsiQueryProductState only), built into libmsi.so.
 * A product is installed when its code stands on a line of $TMPDIR/msi-products.txt (/tmp when
 * TMPDIR is unset), the record that the stand-in msiexec.exe writes. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define INSTALLSTATE_UNKNOWN (-1)
#define INSTALLSTATE_DEFAULT 5

int MsiQueryProductState(const char *product)
{
    const char *tmp = getenv("TMPDIR");
    char path[4096], line[512];
    int state = INSTALLSTATE_UNKNOWN;
    FILE *record;

    snprintf(path, sizeof path, "%s/msi-products.txt", tmp && *tmp ? tmp : "/tmp");
    record = fopen(path, "r");
    if (record == NULL || product == NULL)
        return state;
    while (state == INSTALLSTATE_UNKNOWN && fgets(line, sizeof line, record)) {
        line[strcspn(line, "\r\n")] = '\0';
        if (strcasecmp(line, product) == 0)
            state = INSTALLSTATE_DEFAULT;
    }
    fclose(record);
    return state;
}
