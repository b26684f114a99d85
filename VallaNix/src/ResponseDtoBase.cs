/*
 * Common base for response DTOs, adding nothing to JsonBase.
 */
using Newtonsoft.Json;

namespace VallaNix
{
    public class ResponseDtoBase : JsonBase
    {
    }
}
