/*
 * Stand-in for Windows' kernel32 (CreateFileW, DeviceIoControl) and user32 (ExitWindowsEx),
 * with the simulator's kernel driver behind them, so that IECSimulator.DriverAccess runs under
 * Mono on Linux; IECSimulator.DriverAccess.dll.config maps both DLLs to this library.
 * The device tree is the folder named by IECSIM_DEVICES: each subfolder is one installed device,
 * opened as \\?\ plus its name. The driver keeps each property that control function 2385 sets
 * in a file of the device's folder named by its pid: the property type (4 bytes), then the value.
 */
#include <errno.h>
#include <fcntl.h>
#include <iconv.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_INVALID_FUNCTION 1
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_WRITE_FAULT 29
#define ERROR_READ_FAULT 30
#define ERROR_INVALID_PARAMETER 87
#define CONTROL_CODE(function) ((40000u << 16) | ((function) << 2))
#define HANDLE_BASE 0x40000000
#define MAX_DEVICES 1024

/* The folders of the devices opened; a handle is HANDLE_BASE plus an index, out of the range of
 * Mono's own file descriptors, since Mono closes the SafeFileHandle with its own close. */
static char *devices[MAX_DEVICES];
static int device_count;

static int fail(int error)
{
    errno = error;
    return 0;
}

/* Converts a UTF-16LE string of at most max units, ended by a null unit, to UTF-8. */
static int to_utf8(const uint8_t *in, size_t max, char *out, size_t size)
{
    size_t units = 0;
    while (units < max && (in[2 * units] || in[2 * units + 1]))
    {
        units++;
    }

    char *src = (char *)in;
    size_t left = 2 * units, room = size - 1;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    size_t result = iconv(cd, &src, &left, &out, &room);
    iconv_close(cd);
    *out = 0;
    return result != (size_t)-1;
}

void *CreateFileW(const uint16_t *fileName, uint32_t desiredAccess, uint32_t shareMode, void *securityAttributes,
                  uint32_t creationDisposition, uint32_t flagsAndAttributes, void *templateFile)
{
    char name[PATH_MAX], device[PATH_MAX];
    const char *root = getenv("IECSIM_DEVICES");
    struct stat info;
    if (root && to_utf8((const uint8_t *)fileName, PATH_MAX, name, sizeof name)
        && strncmp(name, "\\\\?\\", 4) == 0 && name[4] && name[4] != '.' && !strchr(name + 4, '/')
        && snprintf(device, sizeof device, "%s/%s", root, name + 4) < (int)sizeof device
        && stat(device, &info) == 0 && S_ISDIR(info.st_mode))
    {
        int index = 0;
        while (index < device_count && strcmp(devices[index], device) != 0)
        {
            index++;
        }

        if (index < MAX_DEVICES)
        {
            if (index == device_count)
            {
                devices[device_count++] = strdup(device);
            }

            return (void *)(intptr_t)(HANDLE_BASE + index);
        }
    }

    errno = ERROR_FILE_NOT_FOUND;
    return (void *)(intptr_t)-1;
}

int DeviceIoControl(void *handle, uint32_t ioControlCode, const uint8_t *inBuffer, uint32_t inBufferSize,
                    uint8_t *outBuffer, uint32_t outBufferSize, uint32_t *bytesReturned, void *overlapped)
{
    intptr_t index = (intptr_t)handle - HANDLE_BASE;
    char file[PATH_MAX];
    if (index < 0 || index >= device_count)
    {
        return fail(ERROR_INVALID_HANDLE);
    }

    if (ioControlCode == CONTROL_CODE(2385))
    {
        /* IEXP_SETPROP_REQ, packed: GUID guid; BYTE pid; INT type; INT size; BYTE value[256]. */
        int32_t size = -1;
        if (inBufferSize >= 281)
        {
            memcpy(&size, inBuffer + 21, 4);
        }

        if (size < 0 || size > 256)
        {
            return fail(ERROR_INVALID_PARAMETER);
        }

        snprintf(file, sizeof file, "%s/%u", devices[index], inBuffer[16]);
        FILE *property = fopen(file, "wb");
        if (!property)
        {
            return fail(ERROR_FILE_NOT_FOUND);
        }

        int written = fwrite(inBuffer + 17, 1, 4, property) == 4
                      && fwrite(inBuffer + 25, 1, size, property) == (size_t)size;
        if (fclose(property) != 0 || !written)
        {
            return fail(ERROR_WRITE_FAULT);
        }

        *bytesReturned = 0;
        return 1;
    }

    if (ioControlCode == CONTROL_CODE(2423))
    {
        /* IEXP_UTIL_FILE_PART, packed: INT64 offset; UINT length; WCHAR path[MAX_PATH]. */
        int64_t offset;
        uint32_t length;
        if (inBufferSize < 532 || !to_utf8(inBuffer + 12, 260, file, sizeof file))
        {
            return fail(ERROR_INVALID_PARAMETER);
        }

        memcpy(&offset, inBuffer, 8);
        memcpy(&length, inBuffer + 8, 4);
        int fd = open(file, O_RDONLY);
        if (fd < 0)
        {
            return fail(ERROR_FILE_NOT_FOUND);
        }

        ssize_t count = pread(fd, outBuffer, length < outBufferSize ? length : outBufferSize, offset);
        close(fd);
        if (count < 0)
        {
            return fail(ERROR_READ_FAULT);
        }

        *bytesReturned = (uint32_t)count;
        return 1;
    }

    return fail(ERROR_INVALID_FUNCTION);
}

int ExitWindowsEx(uint32_t flags, uint32_t reason)
{
    fprintf(stderr, "ExitWindowsEx: flags 0x%x, reason 0x%x\n", flags, reason);
    return 1;
}
