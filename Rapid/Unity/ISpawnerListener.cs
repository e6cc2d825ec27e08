namespace Rapid.Unity
{
    /// <summary>
    /// Told when a spawner creates, spawns or destroys an object.
    /// </summary>
    public interface ISpawnerListener<T>
    {
        void OnCreateObject(ISpawner<T> spawner, T obj);
        void OnSpawnObject(ISpawner<T> spawner, T obj);
        void OnDestroyObject(ISpawner<T> spawner, T obj);
    }
}
