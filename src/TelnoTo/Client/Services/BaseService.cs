/*
 * Holds the HttpClient and mapper that each API service receives once through its constructor and
 * uses for every call.
 */
using AutoMapper;

namespace TelnoTo.Client.Services
{
    public abstract class BaseService
    {
        public HttpClient Http { get; private set; }
        public IMapper Mapper { get; private set; }

        public BaseService(HttpClient httpClient, IMapper mapper)
        {
            this.Http = httpClient;
            this.Mapper = mapper;
        }
    }
}
