/// <summary>
/// Stores the wrapper passed to SetWrapper and forwards the IService Load and Unload calls to
/// overridable hooks that do nothing by default.
/// </summary>
public abstract class BaseService : IService 
{
	protected Wrapper _wrapper;
	public Wrapper Wrapper 
	{
		get 
		{
			return _wrapper;
		}
	}

	void IService.SetWrapper(Wrapper wrapper) 
	{
		_wrapper = wrapper;
	}

	void IService.Load() 
	{
		Load();
	}

	void IService.Unload() 
	{
		Unload();
	}

	protected virtual void Load() 
	{
	}

	protected virtual void Unload() 
	{
	}
}
