/*
 * Lets a module register its types into a given UnityContainer.
 */
using Unity;

namespace Infrastructure
{
    public interface IConfigureUnity
    {
        void Configure(UnityContainer container);
    }
}
