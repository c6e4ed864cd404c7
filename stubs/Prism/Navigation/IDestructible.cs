// Stand-in for Prism (not served here): an object that releases what it holds when asked.
namespace Prism.Navigation
{
    public interface IDestructible
    {
        void Destroy();
    }
}
