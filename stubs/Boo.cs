// Stand-in for Boo.Lang.Useful's command line base, which NuGet does not serve: only what the files call.
namespace Boo.Lang.Useful.CommandLine
{
    public abstract class AbstractCommandLine
    {
    }
}
