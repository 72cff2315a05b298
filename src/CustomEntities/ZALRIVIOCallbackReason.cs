/*
 * Callback phases in order: START is 0, PROGRESS is 1 and FINISHED is 2.
 */
namespace ZALRIVIO.CustomEntities
{
    public enum ZALRIVIOCallbackReason
    {
        ZALRIVIO_CALLBACK_START,
        ZALRIVIO_CALLBACK_PROGRESS,
        ZALRIVIO_CALLBACK_FINISHED
    }
}
