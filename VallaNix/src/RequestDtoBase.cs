/*
 * Common base for request DTOs, adding nothing to JsonBase.
 */
namespace VallaNix
{
    public class RequestDtoBase : JsonBase
    {
    }
}
