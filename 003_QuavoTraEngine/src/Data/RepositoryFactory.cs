/*
 * Returns a new Repository on every call, so callers never share one.
 */
namespace QuavoTra.Engine.Data
{
    public static class RepositoryFactory
    {
        public static Repository CreateRepository()
        {
            return new Repository();
        }
    }
}
