namespace IXVEVO.SSF.Common
{
    public interface ICache<T>
    {
        /// <summary>The value stored under key, or the default when there is none.</summary>
        T Get(string key);

        void Set(string key, T value);
    }
}
