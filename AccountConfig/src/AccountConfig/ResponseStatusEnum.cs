/*
 * Status values reported to script in callback responses.
 */
namespace AccountConfig
{
    public enum ResponseStatusEnum
    {
        Success = 0,
        Failure = 1,
    }
}
