/*
 * Generic get and save for reference types without a key, plus Delete.
 */
namespace Infrastructure
{
    public interface IRepository
    {
        T Get<T>() where T : class;
        bool Save<T>(T obj) where T : class;
        void Delete();
    }
}
