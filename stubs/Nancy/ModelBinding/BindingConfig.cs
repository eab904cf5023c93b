// Stand-in for Nancy's BindingConfig, written from its implementer in Mitatix.App.SPA.Host, which
// takes it as a parameter and reads nothing from it; the stand-in has no settings.
namespace Nancy.ModelBinding
{
    public class BindingConfig
    {
    }
}
