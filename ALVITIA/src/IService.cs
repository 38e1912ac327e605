/// <summary>
/// A service that a <see cref="Wrapper"/> creates on first request and unloads on shutdown.
/// </summary>
public interface IService
{
    void SetWrapper(Wrapper wrapper);
    void Load();
    void Unload();
}
