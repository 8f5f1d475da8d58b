// Stand-in for Boo.Lang, which no registry serves: only the ICallable interface that src/ uses for
// card callbacks.
namespace Boo.Lang
{
    public interface ICallable
    {
        object Call(object[] args);
    }
}
