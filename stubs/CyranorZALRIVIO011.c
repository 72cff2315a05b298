/* Stand-in for the Build77 native red-eye library, CyranorZALRIVIO011.dll: the session calls and
   the automatic correction that the program makes. A pixel whose red stands far above its green
   and blue has its red brought down to the level of the other two. Built with gcc off Windows. */
#include <stdint.h>
#include <stdlib.h>

/* ZALRIVIOError's numbering */
enum { ZALRIVIO_OK = 0, ZALRIVIO_NO_REDEYE_FOUND = 2 };

typedef int (*ZALRIVIOCallBack)(void *callBackStruct, int reason, int percentComplete);

void *ZALRIVIOCreateSession(void *window, const char *customerId, uint64_t key)
{
    return calloc(1, 1);
}

void *ZALRIVIODeleteSession(void *session)
{
    free(session);
    return NULL;
}

/* Works on BGR8 pixels, rows padded to rowAlignment bytes; each pixel is judged alone, so the
   row order does not change the result. */
int ZALRIVIOAutoCorrectBitmap(void *session, int width, int height, unsigned char *bytes,
                              int pixelFormat, int rowOrder, int rowAlignment,
                              ZALRIVIOCallBack callBack, int callBackStruct)
{
    int stride = (width * 3 + rowAlignment - 1) / rowAlignment * rowAlignment;
    int changed = 0;
    for (int y = 0; y < height; y++)
    {
        for (int x = 0; x < width; x++)
        {
            unsigned char *pixel = bytes + (size_t)y * stride + (size_t)x * 3;
            int blue = pixel[0], green = pixel[1], red = pixel[2];
            int other = green > blue ? green : blue;
            if (red > 100 && red > 2 * other)
            {
                pixel[2] = (unsigned char)((green + blue) / 2);
                changed = 1;
            }
        }
    }
    return changed ? ZALRIVIO_OK : ZALRIVIO_NO_REDEYE_FOUND;
}
