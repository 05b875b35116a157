/*
 * Base for URL builders: keeps the machine name for subclasses and a settable host.
 */
namespace SyncInterfaces.Urls
{
    public class BaseUrls
    {
        protected readonly string _machine;

        public BaseUrls(string machine)
        {
            _machine = machine;
        }

        public string Host { get; set; }

    }
}
