// Stand-in for Nancy's request pipelines, written from their caller in Mitatix.App.SPA.Host
// (RequestStartup adds to AfterRequest). Each request gets its own pipelines.
namespace Nancy.Bootstrapper
{
    public interface IPipelines
    {
        AfterPipeline AfterRequest { get; }
    }

    internal sealed class Pipelines : IPipelines
    {
        public AfterPipeline AfterRequest { get; } = new AfterPipeline();
    }
}
